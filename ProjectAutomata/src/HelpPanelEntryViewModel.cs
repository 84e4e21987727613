/*
 * Turns a help entry's body into an ordered list of text and image content for the UI, and carries
 * the entry's enabled and selected flags. The constructor parses the body at once; text runs are
 * trimmed and passed through InputManager.Format, while tags of the form {image, id, height}
 * become image content. A malformed tag stops parsing with a logged error, keeping whatever
 * content came before it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
	public class HelpPanelEntryViewModel {
		private HelpPanelViewModel _helpPanel;
		public HelpPanelEntry entry { get; }
		public HelpPanelEntryViewModel helpPanelEntryViewModel => this;
		public string title => entry?.title;
		public string body => entry?.body;
		public bool isSelected { get; set; }
		public bool isEnabled;
		public List<HelpPanelEntryContentViewModel> content => _content;
		
		private const string IMAGE_CONTENT_TYPE = "image";
		
		private List<HelpPanelEntryContentViewModel> _content = new List<HelpPanelEntryContentViewModel>();

		public HelpPanelEntryViewModel(HelpPanelEntry entry, HelpPanelViewModel helpPanel = null) {
			this.entry = entry;
			_helpPanel = helpPanel;
			InitializeUi();
		}

		/// <summary>
		/// Each call appends to _content, which is not cleared here, so calling it again repeats
		/// the content.
		/// </summary>
		public void InitializeUi()
		{
			try {
				ParseBody();
			} catch (Exception e) {
				Debug.LogError($"Error parsing help topic '{entry.name}'.");
				Debug.LogException(e);
			}
		}
		
		private void ParseBody() {
			// Example: "Intro {image, map, 200} More" yields text "Intro", an image with id "map"
			// and height 200, then text "More".
			for (var i = 0; i < this.body.Length; ) {
				if (body[i] == '{' && ValidateContentTag(i)) {
					_content.Add(ParseContentTag(ref i));
				} else {
					var end = body.IndexOf('{', i);
					if (end < 0) {
						end = body.Length;
					} else while(!ValidateContentTag(end)) {
						end = body.IndexOf('{', end + 1);
						if (end < 0) {
							end = body.Length;
							break;
						}
					}
					// Whitespace between two tags produces an empty text item.
					var text = body.Substring(i, end - i).Trim();
					text = InputManager.instance.Format(text);
					_content.Add(HelpPanelEntryContentViewModel.CreateText(text));
					i = end;
				}
			}
		}

		private bool ValidateContentTag(int startIndex) {
			// startIndex is a local copy here, so checking a tag does not move the caller's
			// position; a '{' with no later '}' still throws FormatException during this check.
			TokenizeContentTag(ref startIndex, out var contentType);
			return String.Equals(contentType, IMAGE_CONTENT_TYPE, StringComparison.OrdinalIgnoreCase);

		}

		private HelpPanelEntryContentViewModel ParseContentTag(ref int startIndex) {
			HelpPanelEntryContentViewModel contentViewModel;
			var tokens = TokenizeContentTag(ref startIndex, out var contentType);
			if (String.Equals(contentType, IMAGE_CONTENT_TYPE, StringComparison.OrdinalIgnoreCase)) {
				// The tag must have exactly a type, an image id and a height; int.Parse throws on
				// a non-numeric height.
				if (tokens.Length != 3) {
					throw new FormatException();
				}
				var image = tokens[1].Trim();
				var height = int.Parse(tokens[2].Trim());
				contentViewModel = HelpPanelEntryContentViewModel.CreateImage(image, height);
			} else {
				throw new FormatException();
			}
			return contentViewModel;
		}

		private string[] TokenizeContentTag(ref int startIndex, out string contentType) {
			var end = body.IndexOf('}', startIndex);
			if (end < 0) {
				throw new FormatException();
			}
			var tokens = body.Substring(startIndex + 1, end - startIndex - 1).Split(',');
			contentType = tokens[0].Trim().ToLower();
			// Moves the caller's position just past the closing brace.
			startIndex = end + 1;
			return tokens;
		}
	}
}
