/*
 * Loading screen that shows the loading help page and holds the realm load back until one frame
 * has been drawn, so the screen appears before the work starts.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BpEngine;
using Battlepaths.Creatures;
using Battlepaths.Items;
using Battlepaths.Screens.Drawers;
using Battlepaths.Util;

namespace Battlepaths.Screens
{
	public class RealmLoadingScreen : GameScreen
	{
		public delegate void dCallbackFunction();
		
		private dCallbackFunction callBackFunction_ { get; set; }
		
		HelpDrawer helpDrawer_ = new HelpDrawer(HelpPage.Loading);
		
		public RealmLoadingScreen(dCallbackFunction callbackFunction) 
        {
            callBackFunction_ = callbackFunction;
		}
		
		bool drawed_ = false;
		
		public override void Draw()
		{
			base.Draw();
			drawed_ = true;
		}
		
		public override void OnPush()
		{
			base.OnPush();
			AddComponent(helpDrawer_);
            drawed_ = false;
		}
		
		public override void Update()
		{
			base.Update();
			
			// Loads only after Draw has run since OnPush, then calls the callback and removes the
			// help drawer and other components.
			if (drawed_) 
			{
				PlayfieldArchive.LoadRealmData();
				callBackFunction_();
				RemoveAllComponents();
			}
		}
	}
}
