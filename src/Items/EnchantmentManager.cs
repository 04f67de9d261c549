/*
 * Wraps one EnchantableItem supplied to the constructor. The class as shown only stores that
 * reference and performs no operations on it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BpEngine;
using System.Runtime.CompilerServices;


namespace Battlepaths.Items
{
    class EnchantmentManager
    {
        EnchantableItem managedItem_;

        public EnchantmentManager(EnchantableItem managedItem)
        {
            managedItem_ = managedItem;
        }
    }
}
