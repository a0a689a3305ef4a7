using SelleVan.Editing;

namespace SelleVan.Assets
{
    /// <summary>
    /// Get or set asset configuration.
    /// </summary>
	public static class AssetConfiguration
	{
        /// <summary>
        /// Gets or sets the default duration of picture in video project.
        /// </summary>
		public static int PictureDuration
		{
			get
			{
                return EditingSolution.Configuration.Assets.PictureDuration;
			}
			set
			{
                EditingSolution.Configuration.Assets.PictureDuration = value;

			}
		}

        /// <summary>
        /// Gets or sets the default duration of text in video project.
        /// </summary>
		public static int TextDuration
		{
			get
			{
                return EditingSolution.Configuration.Assets.TextEffectDuration;
			}
			set
			{
                EditingSolution.Configuration.Assets.TextEffectDuration = value;

			}
		}

        /// <summary>
        /// Gets or sets the default duration of effect in video project.
        /// </summary>
		public static int EffectDuration
		{
			get
			{
                return EditingSolution.Configuration.Assets.VideoEffectDuration;
			}
			set
			{
                EditingSolution.Configuration.Assets.VideoEffectDuration = value;

			}
		}

        /// <summary>
        /// Gets or sets the default duration of transition in video project.
        /// </summary>
		public static int VideoTransitionDuration
		{
			get
			{
                return EditingSolution.Configuration.Assets.VideoTransitionDuration;
			}
			set
			{
                EditingSolution.Configuration.Assets.VideoTransitionDuration = value;
			}
		}

        /// <summary>
        /// Gets or sets the default duration of audio transition in audio file.
        /// </summary>
		public static int AudioTransitionDuration
		{
			get
			{
                return EditingSolution.Configuration.Assets.AudioTransitionDuration;
			}
			set
			{
                EditingSolution.Configuration.Assets.AudioTransitionDuration = value;
			}
		}
	}
}
