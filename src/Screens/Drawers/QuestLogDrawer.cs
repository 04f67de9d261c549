/*
 * Draws a full-screen quest log panel. Load fetches the textures and fonts and centres the
 * background in the viewport. Draw runs one SpriteBatch pass through the resolution transform and
 * draws, in order, the background and captions, the active quests for realmId_, and up to four
 * completed quests taken from the end of their list. Both quest lists are fetched from the
 * QuestManager on every frame, so changes show up immediately.
 */
using Battlepaths.Questing;
using BpEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Battlepaths.Screens.Drawers
{
    internal class QuestLogDrawer : Component
    {
        private Texture2D background_;
        private SpriteFont captionFont_;
        private SpriteFont font_;
        private Texture2D rightShoulder_;
        private Vector2 screenTopLeft_;
        private float textLeft_;
        private QuestManager questManager_;
        private int realmId_;

        public QuestLogDrawer(QuestManager questManager, int realmId)
        {
            questManager_ = questManager;
            realmId_ = realmId;
        }

        protected override void Load()
        {
            background_ = Parent.Engine.Content.Load<Texture2D>("screens/inventoryBackground");
            rightShoulder_ = Parent.Engine.Content.Load<Texture2D>("Graphics/Buttons/xboxControllerRightShoulder");
            font_ = Parent.Engine.Content.Load<SpriteFont>("fonts/BoldFontLarge");
            captionFont_ = Parent.Engine.Content.Load<SpriteFont>("fonts/BoldFontXL");
            // Centres the background: each offset is half of the viewport size minus the texture
            // size, using integer division.
            screenTopLeft_ = new Vector2((Constants.ViewportWidth - background_.Width) / 2, (Constants.ViewportHeight - background_.Height) / 2);
            textLeft_ = screenTopLeft_.X + 55;
        }

        public override void Draw()
        {
            // Immediate mode draws each call in order. All fixed coordinates used below are passed
            // through the resolution transformation matrix.
            SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null, null, Resolution.GetTransformationMatrix());
            DrawBackground();
            DrawActiveQuestInfo();
            DrawCompletedQuestInfo();
            SpriteBatch.End();
        }

        private void DrawBackground()
        {
            SpriteBatch.Draw(background_, screenTopLeft_, Color.White);
            SpriteBatch.Draw(rightShoulder_, new Rectangle((int)screenTopLeft_.X + 750, (int)screenTopLeft_.Y + 27, 57, 23), Color.White);
            DrawCenteredText(captionFont_, "Quest Log", 520, (int)screenTopLeft_.Y + 40, Color.Khaki);
            SpriteBatch.DrawString(font_, "Active Quests In Current Realm", new Vector2(textLeft_, 185), Color.Khaki);
            SpriteBatch.DrawString(font_, "Recently Finished", new Vector2(textLeft_, 500), Color.Khaki);
        }

        private void DrawActiveQuestInfo()
        {
            // Active quests are drawn in rows 30 pixels apart starting at y = 215, with no limit
            // on the number of rows.
            var top = 215;
            var margin = 30;
            
            var quests = questManager_.GetActiveQuests(realmId_);
            if (quests.Count == 0)
            {
                SpriteBatch.DrawString(font_, "none", new Vector2(textLeft_, top), Color.White);
                return;
            }

            for (var i = 0; i < quests.Count; i++)
            {
                var quest = quests[i];
                SpriteBatch.DrawString(font_, quest.GoalText, new Vector2(textLeft_, top + margin*i), Color.White);
            }
        }

        private void DrawCompletedQuestInfo()
        {
            var top = 530;
            var margin = 30;

            var quests = questManager_.GetCompletedQuests(realmId_);
            if (quests.Count == 0)
            {
                SpriteBatch.DrawString(font_, "none", new Vector2(textLeft_, top), Color.White);
                return;
            }

            // j counts drawn rows, and walking i from the end of the list draws the last entries
            // first. For example, with 6 quests, indices 5, 4, 3 and 2 are drawn before the cap of
            // four ends the loop.
            var j = 0;
            for (var i = 0; i < quests.Count; i++)
            {
                var index = quests.Count - i - 1;
                var quest = quests[index];
                SpriteBatch.DrawString(font_, quest.FinishedText, new Vector2(textLeft_, top + margin*j), Color.Gray);

                j++;

                if (j == 4)
                {
                    return;
                }
            }
        }
    }
}
