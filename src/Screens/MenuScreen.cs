/*
 * Game screen that hosts the menu. On first load it attaches one MenuDrawer built on the shared
 * navigation object. OnPush marks the player as in the menu, clears the navigation parameters and
 * sets Running. Exit clears both flags and saves settings only when the player is on a playfield.
 */
using Microsoft.Xna.Framework.Graphics;
using BpEngine;
using Battlepaths.Menu;

namespace Battlepaths.Screens
{
  public class MenuScreen : GameScreen
  {
    private GameMenuNavigation gameMenuNavigation_;
    private bool running;
    private MenuDrawer menuDrawer_;
    
    public bool Running
    {
      get { return this.running; }
    }

    public string CharacterName { get; set; }
    public string SelectedRealm { get; set; }

    // ctor
    public MenuScreen(GameMenuNavigation gameMenuNavigation)
      : base()
    {
      this.gameMenuNavigation_ = gameMenuNavigation;
    }

    protected override void Load()
    {
      // The Loaded check stops a repeat Load from adding a second drawer.
      if (!this.Loaded)
      {
        this.menuDrawer_ = new MenuDrawer(this.gameMenuNavigation_);
        this.AddComponent(this.menuDrawer_);
      }
    }

    public override void Exit()
    {
      base.Exit();

      PlayerState.PlayerInMenu = false;
      this.running = false;

      if (PlayerState.PlayerOnPlayfield)
      {
        SaveGame.SaveSettings();
      }
    }

    public override void OnPush()
    {
      base.OnPush();

      PlayerState.PlayerInMenu = true;
      this.gameMenuNavigation_.Parameters.Clear();
      this.running = true;
    }

  }
}
