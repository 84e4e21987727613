/*
 * One piece of a help entry's parsed body, either a text block or an image, built through the two
 * factory methods, which set the type and the matching payload.
 */
using UnityEngine;

namespace ProjectAutomata {
	public class HelpPanelEntryContentViewModel {
		public HelpTopicContentType type { get; private set; }
		public bool isText => type == HelpTopicContentType.TEXT;
		public string text { get; private set; }
		public bool isImage => type == HelpTopicContentType.IMAGE;
		public Sprite image { get; private set; }
		public float iamgeHeight { get; private set; }

		private const int DEFAULT_IMAGE_HEIGHT = 100;

		public static HelpPanelEntryContentViewModel CreateText(string text) {
			return new HelpPanelEntryContentViewModel {
				type = HelpTopicContentType.TEXT,
				text = text,
			};
		}

		public static HelpPanelEntryContentViewModel CreateImage(string image, int height = 0) {
			var tex2d = GameData.instance.GetAsset<Texture2D>(image);
			// A missing texture falls back to a plain white texture so a sprite can still be
			// built.
			if(!tex2d) {
				tex2d = Texture2D.whiteTexture;
			}

			// The sprite covers the whole texture with a centred pivot; a height of zero or less
			// becomes 100, so a tag like {image, x, 0} shows at 100.
			var rect = new Rect(0f, 0f, tex2d.width, tex2d.height);
			return new HelpPanelEntryContentViewModel() {
				type = HelpTopicContentType.IMAGE,
				image = Sprite.Create(tex2d, rect, new Vector2(0.5f, 0.5f)),
				iamgeHeight = height > 0 ? height : DEFAULT_IMAGE_HEIGHT,
			};
		}
	}
}
