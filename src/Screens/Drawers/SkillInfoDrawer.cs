using System;
using System.Linq;
using System.Collections.Generic;
using BpEngine;
using Battlepaths.Creatures;
using Battlepaths.Specials;
using Battlepaths.Items;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Battlepaths.Screens.Drawers
{
     /// <summary>
     /// The special info screen. Shows the player's learned specials and
     /// their power levels.
     /// </summary>
     class SkillInfoDrawer : Component
     {
          Texture2D background_;
          Texture2D skillSprites_;
          Texture2D rightShoulder_;

          SpriteFont captionFont_;
          SpriteFont hintFont_;
          SpriteFont skillCaptionFont_;

          /// <summary>
          /// The player's stats.
          /// </summary>
          Player player_;

          Vector2 screenTopLeft_;
          float textLeft_;

          List<Skill> skills_;

          public SkillInfoDrawer(Player p)
          {
               player_ = p;
               // The skill list is read once, when the drawer is built. Skills learned later show
               // only in a new instance.
               skills_ = SkillManager.GetSkillsByIdList(p.Skills);
          }


          /// <summary>
          /// Loads the required graphics to draw the background and the skill
          /// icons.
          /// </summary>
          protected override void Load()
          {
               background_ = Parent.Engine.Content.Load<Texture2D>("screens/inventoryBackground");
               captionFont_ = Parent.Engine.Content.Load<SpriteFont>("fonts/BoldFontXL");
               hintFont_ = Parent.Engine.Content.Load<SpriteFont>("fonts/BoldFontLarger");
               rightShoulder_ = Parent.Engine.Content.Load<Texture2D>("Graphics/Buttons/xboxControllerRightShoulder");
               skillCaptionFont_ = Parent.Engine.Content.Load<SpriteFont>("fonts/FontLarge");
               skillSprites_ = Parent.Engine.Content.Load<Texture2D>("spritesheets/skills");
               // Centers the background on a 1040x720 virtual screen.
               screenTopLeft_ = new Vector2((Constants.ViewportWidth - background_.Width ) / 2, (Constants.ViewportHeight - background_.Height)/2);
               textLeft_ = screenTopLeft_.X + 55;
          }

          /// <summary>
          /// Draws the background of the screen and the information about
          /// the player's specials.
          /// </summary>
          public override void Draw()
          {
               SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null,
                    null, Resolution.GetTransformationMatrix());
               
               DrawBackground();
               DrawSkillInfo();

               SpriteBatch.End();
          }

          /// <summary>
          /// Draws the icon, level and description of up to five specials.
          /// </summary>
          private void DrawSkillInfo()
          {
               int left = (int)screenTopLeft_.X + 50;
               int top = 175;
               int textY = 105;
               string skillInfo = string.Empty;

               // At most five specials fit on the screen. Any beyond that are not shown.
               int numSkills = Math.Min(5, skills_.Count);

               if (numSkills == 0)
               {
                    SpriteBatch.DrawString(skillCaptionFont_, "No Specials learned yet", 
                         new Vector2(left, top), Color.Khaki);
               }

               for (int i = 0; i < numSkills; i++)
               {
                    int level = skills_[i].GetPowerLevel(player_.Attributes);
                    string nextLevel = skills_[i].AffectingAttribute.ToString();

                    // Levels 1 and 2 show the attribute value that reaches the next level, 14 or
                    // 21. Level 3 is the cap.
                    if (level == 1)
                    {
                         nextLevel += " " + 14;
                    }

                    if (level == 2)
                    {
                         nextLevel += " " + 21;
                    }

                    if (level == 3)
                    {
                         // This replaces the attribute name instead of appending to it.
                         nextLevel = " Maximum Reached";
                    }
                    
                    skillInfo = skills_[i].Name;

                    // Passive skills show no level or next-level text.
                    if (skills_[i].IsPassive)
                    {
                         skillInfo += " (passive)";
                    }
                    else
                    {
                         skillInfo += " Level " + level + " - Next Level: " + nextLevel;
                    }

                    // draw the skill's icon first

                    Rectangle rect = GetRectangleInSpritesheet(skillSprites_, skills_[i].Id);

                    // Rows are 105 pixels apart, starting at y 175. Example: the third row (i = 2)
                    // starts at y 385.
                    SpriteBatch.Draw(skillSprites_, 
                         new Rectangle(left, top + textY * i, SKILL_BOX_WIDTH, SKILL_BOX_HEIGHT),
                         rect, Color.White);

                    Color nameColor = Color.White;
                    SpriteBatch.DrawString(skillCaptionFont_, skillInfo, 
                         new Vector2(left + 100, top + 2 + textY * i), Color.Khaki);

                    string text = skills_[i].Description;
                    // Shows the description of the special for the current power level when there
                    // is one, otherwise the skill's general text.
                    Special special = skills_[i].GetSpecial(player_.Attributes);

                    if (special != null)
                    {
                         text = special.Description;
                    }

                    // The description is drawn from x + 59 on the caption's row; its text starts with
                    // a line break and spaces, which put it under the caption.
                    SpriteBatch.DrawString(skillCaptionFont_, text,
                         new Vector2(left + 59, top + 2 + textY * i), nameColor);

               }

          }

          /// <summary>
          /// Draws the screen's background image, the shoulder button image and
          /// the caption.
          /// </summary>
          private void DrawBackground()
          {
               SpriteBatch.Draw(background_, screenTopLeft_, Color.White);

               // right shoulder button image
               SpriteBatch.Draw(rightShoulder_, new Rectangle((int)screenTopLeft_.X + 750, (int)screenTopLeft_.Y + 27, 57, 23), Color.White);

               DrawCenteredText(captionFont_, "Special Info", 520, (int)screenTopLeft_.Y + 40, Color.Khaki);

          }


          const int SKILL_BOX_WIDTH = 70;
          const int SKILL_BOX_HEIGHT = 70;

     }
}
