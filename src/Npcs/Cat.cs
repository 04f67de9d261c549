/*
 * A non-player character that handles interaction like any other, then adds a short speech-bubble
 * animation above itself unless it has already been poked.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using BpEngine;
using Battlepaths.Screens;
using Battlepaths.Util;

namespace Battlepaths.Npcs
{
  class Cat : NpcBase
  {
    public Cat(Playfield playfield, IntTupel position, int spriteId, int flag)
      : base(playfield, position, spriteId)
    {}

    public override void Interact(Creatures.Player p)
    {
      // Say greeting, turn to player.
      base.Interact(p);

      // Show speech bubble.
      if (!isPoked_)
      {
        // Runs after the base interaction, so the bubble follows the greeting and the turn;
        // isPoked_ is state inherited from the base class.
        AddEffectAnimation(
          new Animatable(
            1200,
            0,
            1,
            1,
            "%g...meeeoow...",
            false,
            false,
            null,
            false,
            new IntTupel(0,30),
            1,
            false
          )
        );
      }

    }

  }
}
