/*
 * Plays named sound effects through a fixed ring of instances. The static constructor loads every
 * effect once from the engine's content manager, so the engine must exist before the class is
 * first used. Each PlaySound takes the next ring slot, disposes whatever instance is there, even
 * one still playing, and starts a new instance of the requested effect. The class therefore keeps
 * no more live instances than the ring size.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;

namespace Battlepaths.Sound
{
	static class SfxMaster
	{
		/// <summary>
		/// Ring size: the 101st sound reuses slot 0.
		/// </summary>
		const int MAX_SOUND_INSTANCES = 100;

		/// <summary>
		/// Makes Initialize safe to call again after the static constructor has run it.
		/// </summary>
		static bool initialized_ = false;
		/// <summary>
		/// Keys are matched case-sensitively, and some differ in case from their asset paths, such
		/// as Level-Up and LowHealth, so callers must use the key exactly.
		/// </summary>
		static Dictionary<String, SoundEffect> sounds_ = new Dictionary<String, SoundEffect>();
		static SoundEffectInstance[] m_SoundInstances = new SoundEffectInstance[MAX_SOUND_INSTANCES];
		/// <summary>
		/// Grows by one for each play that gets past the Active and name checks; taken modulo the
		/// ring size, it picks the slot.
		/// </summary>
		static int instanceCounter_ = 0;
		static SfxMaster() { Initialize(); }
		
		public static void Initialize()
		{
			if (initialized_)
				return;
			
			// Any asset that fails to load throws here, inside the static constructor, before
			// initialized_ is set.
			sounds_["aim"] = GameState.GameEngine.Content.Load<SoundEffect>("sounds/aim");
			sounds_["bad_enchantment"] = GameState.GameEngine.Content.Load<SoundEffect>("sounds/bad_enchantment");
			sounds_["bat-attack"] = GameState.GameEngine.Content.Load<SoundEffect>("sounds/bat-attack");
			sounds_["bomb-explosion"] = GameState.GameEngine.Content.Load<SoundEffect>("sounds/bomb-explosion");
			sounds_["chain-lightning"] = GameState.GameEngine.Content.Load<SoundEffect>("sounds/chain-lightning");
			sounds_["crystal"] = GameState.GameEngine.Content.Load<SoundEffect>("sounds/crystal");
			sounds_["dying"] = GameState.GameEngine.Content.Load<SoundEffect>("sounds/dying");
			sounds_["EagleEye"] = GameState.GameEngine.Content.Load<SoundEffect>("sounds/EagleEye");
			sounds_["fireskull-attack"] = GameState.GameEngine.Content.Load<SoundEffect>("sounds/fireskull-attack");
			sounds_["goblin-attack"] = GameState.GameEngine.Content.Load<SoundEffect>("sounds/goblin-attack");
			sounds_["goblin-hit"] = GameState.GameEngine.Content.Load<SoundEffect>("sounds/goblin-hit");
			sounds_["goodeffect"] = GameState.GameEngine.Content.Load<SoundEffect>("sounds/goodeffect");
			sounds_["haste"] = GameState.GameEngine.Content.Load<SoundEffect>("sounds/haste");
			sounds_["healthboost"] = GameState.GameEngine.Content.Load<SoundEffect>("sounds/healthboost");
			sounds_["Level-Up"] = GameState.GameEngine.Content.Load<SoundEffect>("sounds/level-up");
			sounds_["lightning-strike"] = GameState.GameEngine.Content.Load<SoundEffect>("sounds/lightning-strike");
			sounds_["LowHealth"] = GameState.GameEngine.Content.Load<SoundEffect>("sounds/lowhealth");
			sounds_["maidA"] = GameState.GameEngine.Content.Load<SoundEffect>("sounds/maidA");
			sounds_["money"] = GameState.GameEngine.Content.Load<SoundEffect>("sounds/money");
			sounds_["magic-attack1"] = GameState.GameEngine.Content.Load<SoundEffect>("sounds/magic-attack1");
			sounds_["magic-attack2"] = GameState.GameEngine.Content.Load<SoundEffect>("sounds/magic-attack2");
			sounds_["mummy-attack"] = GameState.GameEngine.Content.Load<SoundEffect>("sounds/mummy-attack");
			sounds_["navigate"] = GameState.GameEngine.Content.Load<SoundEffect>("sounds/navigate");
			sounds_["obelisk"] = GameState.GameEngine.Content.Load<SoundEffect>("sounds/obelisk");
			sounds_["ogre-attack"] = GameState.GameEngine.Content.Load<SoundEffect>("sounds/ogre-attack");
			sounds_["ork-attack"] = GameState.GameEngine.Content.Load<SoundEffect>("sounds/ork-attack");
			sounds_["piu"] = GameState.GameEngine.Content.Load<SoundEffect>("sounds/piu");
			sounds_["putput"] = GameState.GameEngine.Content.Load<SoundEffect>("sounds/putput");
			sounds_["PowerStrike"] = GameState.GameEngine.Content.Load<SoundEffect>("sounds/PowerStrike");
			sounds_["questcomplete"] = GameState.GameEngine.Content.Load<SoundEffect>("sounds/questcomplete");
			sounds_["regeneration"] = GameState.GameEngine.Content.Load<SoundEffect>("sounds/regeneration");
			sounds_["select"] = GameState.GameEngine.Content.Load<SoundEffect>("sounds/select");
			sounds_["scarab-attack"] = GameState.GameEngine.Content.Load<SoundEffect>("sounds/scarab-attack");
			sounds_["scorpion-attack"] = GameState.GameEngine.Content.Load<SoundEffect>("sounds/scorpion-attack");
			sounds_["sleep"] = GameState.GameEngine.Content.Load<SoundEffect>("sounds/sleep");
			sounds_["snake-attack"] = GameState.GameEngine.Content.Load<SoundEffect>("sounds/snake-attack");
			sounds_["standard_hit"] = GameState.GameEngine.Content.Load<SoundEffect>("sounds/standard_hit");
			sounds_["summon"] = GameState.GameEngine.Content.Load<SoundEffect>("sounds/summon");
			sounds_["teleport"] = GameState.GameEngine.Content.Load<SoundEffect>("sounds/teleport");
			sounds_["thrust"] = GameState.GameEngine.Content.Load<SoundEffect>("sounds/thrust");
			sounds_["torchout"] = GameState.GameEngine.Content.Load<SoundEffect>("sounds/torchout");
			sounds_["treasurekey"] = GameState.GameEngine.Content.Load<SoundEffect>("sounds/treasurekey");
			sounds_["warcry"] = GameState.GameEngine.Content.Load<SoundEffect>("sounds/warcry");
			sounds_["wormhole"] = GameState.GameEngine.Content.Load<SoundEffect>("sounds/wormhole");
			sounds_["zombie-attack"] = GameState.GameEngine.Content.Load<SoundEffect>("sounds/zombie-attack");

			// Filling the ring up front gives the first pass of PlaySound an instance to dispose
			// in each slot.
			for (int i = 0; i < MAX_SOUND_INSTANCES; i++)
				m_SoundInstances[i] = sounds_["piu"].CreateInstance();
			
			// Sound starts enabled; PlaySound does nothing while Active is false.
			Active = true;
			
			initialized_ = true;
		}
		
		public static bool Active { get; set; }
		
		public static void PlaySound(String soundName) 
		{
			if (!Active)
				return;

			if (soundName == null || soundName == String.Empty)
				return;

			// An unknown name throws KeyNotFoundException after the slot's old instance was
			// disposed; the catch swallows it, and the slot keeps that disposed instance until its
			// next turn.
			try
			{
				// Example: the counter at 0 uses slot 0, and the counter at 100 uses slot 0 again.
				int selectedSound = instanceCounter_++ % MAX_SOUND_INSTANCES;
				m_SoundInstances[selectedSound].Dispose();
				m_SoundInstances[selectedSound] = sounds_[soundName].CreateInstance();
				m_SoundInstances[selectedSound].Play();
			}
			catch
			{
			}
		}
		
	}
}
