/*
 * Shows a stash inventory as its own screen. It draws a background, title and button hints, and
 * the item grid comes from InventoryDrawerBase. Load fetches the textures and fonts and centres
 * the background in the viewport, and DrawBackground relies on that. Selecting a highlighted stash
 * item moves it into the player's inventory if there is room; otherwise a message is queued. Draw
 * opens one immediate, alpha-blended batch with the resolution transform, and the base drawing
 * runs inside it.
 */
using System.Linq;
using BpEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Battlepaths;
using Battlepaths.Items;
using Battlepaths.Sound;
using Battlepaths.Creatures;
using Microsoft.Xna.Framework.Content;

namespace Battlepaths.Screens.Drawers
{
  public class StashDrawer : InventoryDrawerBase
  {
    // Graphical contents.
    private Texture2D background;

    private Texture2D buttonA;
    private Texture2D buttonB;
    private Texture2D buttonY;

    private SpriteFont font;
    private SpriteFont hugefont;

    /// <summary>
    /// Top left corner of the centred background, set in Load; the title's vertical position is
    /// derived from it.
    /// </summary>
    private Vector2 screenTopLeft_;
    private Color captionColor_ = Color.Khaki;
    private string title_;
    private Player player_;

    // ctor.
    public StashDrawer(Player p, Inventory i, int rows, int columns, Vector2 firstBoxPosition, string title)
      : base(i, rows, columns, firstBoxPosition, true)
    {
      // The player is kept apart from the stash inventory passed to the base, because taking an
      // item moves it from one inventory to the other.
      this.player_ = p;
      this.title_ = title;
    }

    // Private methods.
    private void DrawBackground()
    {
      this.SpriteBatch.Draw(this.background, this.screenTopLeft_, Color.White);

      // Hints sit on one row at y 624: A at x 117, Y at 423 and B at 837. Each is 30 pixels
      // square, with its label 10 pixels to the right of the icon and 4 pixels lower.
      int buttonSize = 30;

      base.DrawCenteredText(this.hugefont, this.title_, 520, (int)this.screenTopLeft_.Y + 40, this.captionColor_);

      int textDist = 4;
      int posY = 624;
      int textPosY = posY + textDist;
      int startX = 117;

      // The Take hint appears only while GetHighlightedItem returns an item.
      Item actual = this.GetHighlightedItem(false);
      if (actual != null)
      {
        this.SpriteBatch.Draw(this.buttonA, new Rectangle(startX, posY, buttonSize, buttonSize), Color.White);
        this.SpriteBatch.DrawString(this.font, "Take", new Vector2(startX + buttonSize + 10, textPosY), Color.White);
      }

      this.SpriteBatch.Draw(this.buttonB, new Rectangle(startX + 720, posY, buttonSize, buttonSize), Color.White);
      this.SpriteBatch.DrawString(this.font, "Back", new Vector2(startX + 720 + buttonSize + 10, textPosY), Color.White);

      this.SpriteBatch.Draw(buttonY, new Rectangle(startX + 306, posY, buttonSize, buttonSize), Color.White);
      this.SpriteBatch.DrawString(font, "Put Items in Stash", new Vector2(startX + 306 + buttonSize + 10, textPosY), Color.White);
    }

    // Gets called when loading this game state.
    protected override void Load()
    {
      base.Load();

      this.background = this.Parent.Engine.Content.Load<Texture2D>("Screens/inventoryBackground");
      // Integer division centres the background; a 1000x600 image in a 1280x720 viewport gives a
      // corner at (140,60).
      this.screenTopLeft_ = new Vector2((Constants.ViewportWidth - this.background.Width) / 2, (Constants.ViewportHeight - this.background.Height) / 2);

      this.buttonA = this.Parent.Engine.Content.Load<Texture2D>("Graphics/Buttons/xboxControllerButtonA");
      this.buttonB = this.Parent.Engine.Content.Load<Texture2D>("Graphics/Buttons/xboxControllerButtonB");
      this.buttonY = this.Parent.Engine.Content.Load<Texture2D>("Graphics/Buttons/xboxControllerButtonY");

      this.font = this.Parent.Engine.Content.Load<SpriteFont>("Fonts/BoldFontNormal");
      this.hugefont = this.Parent.Engine.Content.Load<SpriteFont>("Fonts/BoldFontXL");
    }

    // Picks an item from inventory.
    protected override void SelectItem()
    {
      Item i = this.GetHighlightedItem(false);

      if (i == null)
        return;

      // A full player inventory stops the move before anything leaves the stash.
      if (!this.player_.Inventory.CanCollect(i))
      {
        GameState.QueueGameMessage("Your inventory is full");
        return;
      }

      if (this.player_.Inventory.CanCollect(i))
      {
        SfxMaster.PlaySound("putput");
        // The item is added to the player first and only then removed from the stash.
        this.player_.Inventory.AddItem(i, true);
        this.inventory_.RemoveItem(i);

        return;
      }

    }

    public override void Draw()
    {
      // In immediate mode each sprite is drawn as it is submitted, so the background is drawn
      // before base.Draw runs within the same pair.
      base.SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null, null, Resolution.GetTransformationMatrix());
      this.DrawBackground();
      base.Draw();
      base.SpriteBatch.End();
    }
  }
}
