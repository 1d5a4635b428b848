/*
 * Base asset for a locally unlockable product, whose unlock and active state live in the shop save
 * module that all products share through a static field.
 */
using PeldeLix.Module.SaveModule;
using System;
using UnityEngine;

namespace PeldeLix.Module.ShopLocal
{
	[Serializable]
	public abstract class ILocalProduct : ScriptableObject
	{
		public string Id;

		public Sprite Icon;
		public string Name;
		public string Descritption;

		[SerializeField]
		private bool DefaultActivation;

		protected static ShopModule module;

		/// <summary>
		/// Must run after PlayerSaves.Init has created the instance and before any property or
		/// method below is used.
		/// </summary>
		public void Init()
		{
			if (module == null)
				module = PlayerSaves.Instance.GetModule<ShopModule>(PlayerSaves.SHOPMODULE_KEY);
		}

		/// <summary>
		/// Reading this unlocks a product marked DefaultActivation that isn't unlocked yet, so the
		/// first read can change saved state.
		/// </summary>
		public bool IsUnlocked
		{
			get
			{
				if (DefaultActivation && !module.IsUnlocked(Id))
					Unlock();
				return module.IsUnlocked(Id);
			}
		}

		public bool IsActivated
		{
			get
			{
				return module.IsActive(Id);
			}
		}

		virtual public void Unlock()
		{
			module.Unlock(Id);
		}

		virtual public void Activate()
		{
			module.Activate(Id);
		}
	}
}
