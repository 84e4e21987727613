/*
 * Sets the ambient sound to match the current recipe of the RecipeUser on the same object, at
 * Awake and on every recipe change. It then asks the audio system to replay the sound if it is
 * playing. A recipe with no matching entry keeps the previous sound.
 */
using System;

namespace ProjectAutomata
{
	public class ProximityRecipeAudioSource : ProximityBasedAudioSource
	{
		[Serializable]
		public class RecipeSound
		{
			[GameDataObjectProperty(typeof(Recipe))]
			public Recipe recipe;
			
			[GameDataObjectProperty(typeof(AudioEvent))]
			public AudioEvent sound;
		}
		
		public RecipeSound[] sounds;

		RecipeUser _user;
		
		protected override void Awake()
		{
			base.Awake();

			_user = GetComponent<RecipeUser>();
			
			_user.onRecipeChanged.AddListener(RecipeChanged);
			
			UpdateRecipeSound(_user.currentRecipe);
		}

		void RecipeChanged(RecipeUser user, Recipe oldRecipe, Recipe newRecipe)
		{
			UpdateRecipeSound(newRecipe);
		}

		void UpdateRecipeSound(Recipe newRecipe)
		{
			var recipeSound = Array.Find(sounds, s => s.recipe == newRecipe);

			if (recipeSound != null)
			{
				audioEvent = recipeSound.sound;
			}

			ProximityBasedAudioSystem.instance.UpdateSound(this);
		}
	}
}
