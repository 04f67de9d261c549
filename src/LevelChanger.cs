using BpEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Battlepaths.Screens;

namespace Battlepaths
{
    /// <summary>
    /// Carries out a level change (stairs, teleporter or wormhole travel) that the playfield
    /// screen has allowed: the screen fades to black showing the name of the destination map,
    /// then the player is moved there. PlayfieldManager raises LevelChangedEvent, and the
    /// playfield screen sets up the new map, which also removes this component.
    /// </summary>
    public class LevelChanger : Component
    {
        /// <summary>
        /// Time in milliseconds to fade out before the change is made.
        /// </summary>
        private const double FadeDuration = 300.0;

        private LevelChangeInfo levelChangeInfo_;
        private MapInfo destination_;
        private bool changed_;
        private double timePassed_;

        private Texture2D blackTexture_;
        private SpriteFont font_;

        public LevelChanger(LevelChangeInfo info)
        {
            levelChangeInfo_ = info;
            destination_ = PlayfieldManager.GetMapInfo(info);
        }

        protected override void Load()
        {
            base.Load();

            blackTexture_ = BpGraphics.CreatePanelTexture(Parent.Engine.GraphicsDevice, 1, 1, Color.Black);
            font_ = Parent.Engine.Content.Load<SpriteFont>("Fonts/BoldFontXL");
        }

        public override void Draw()
        {
            float alpha = MathHelper.Clamp((float)(timePassed_ / FadeDuration), 0f, 1f);

            SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, Resolution.GetTransformationMatrix());

            SpriteBatch.Draw(blackTexture_, new Rectangle(0, 0, 1280, 720), Color.White * alpha);
            DrawCenteredText(font_, destination_.Name, 640, 360, Color.White * alpha);

            SpriteBatch.End();
        }

        public override void Update()
        {
            timePassed_ += GameState.GameTime.ElapsedGameTime.TotalMilliseconds;

            // The change is made once; setting up the new map removes this component.
            if (!changed_ && timePassed_ >= FadeDuration)
            {
                changed_ = true;
                PlayfieldManager.InstantLevelChange(levelChangeInfo_, PlayerState.Player);
            }
        }
    }
}
