/*
 * Shows help. Pushing the screen adds a drawer, created with the screen and opened at the key
 * mapping page, and sets the in-help flag. Exiting removes every component and clears that flag.
 */
using BpEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Battlepaths.Screens.Drawers;

namespace Battlepaths.Screens
{
     public class HelpScreen : GameScreen
    {
          HelpDrawer helpTextDrawer_ = new HelpDrawer(HelpPage.KeyMapping);

          public override void OnPush()
        {
            base.OnPush();
            AddComponent(helpTextDrawer_);
            PlayerState.PlayerInHelpScreen = true;
        }

        public override void Exit()
        {
            base.Exit();
            RemoveAllComponents();
            PlayerState.PlayerInHelpScreen = false;
        }
    }
}
