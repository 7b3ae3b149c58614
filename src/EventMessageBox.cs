/*
 * A message box that shows a caption, a message and a downloaded image. When immediately is set,
 * the box shows at once and the image fills in later; otherwise it waits for the image before
 * showing.
 */
using UnityEngine;

public class EventMessageBox : MessageBox
{
		public UILabel captionLabel;
		public UILabel messageLabel;
		public UITexture image;
		public WebImageLoader imageLoader = null;
		
		public void Show(bool doLocalize, string caption, string message, string imageUrl, bool immediately)
		{
				// Set caption
				_setLabelText(captionLabel, doLocalize, caption);
				// Set message
				_setLabelText(messageLabel, doLocalize, message);
	
				if (immediately)
				{
						_show();
				}

				// The image address is passed through localization before loading, and the texture
				// is set in the load callback.
				imageLoader.StartCoroutine(imageLoader.LoadImage(LocalizationUtils.LocalizeText(imageUrl), (tex) =>
				{
						image.mainTexture = tex;
						
						if (!immediately)
						{
								_show();
						}
				}));
		}

		private void _setLabelText(UILabel label, bool doLocalize, string text)
		{
				if (label != null)
				{
						if (doLocalize)
						{
								LocalizationUtils.SetLabelText(label, text);
						}
						else
						{
								label.text = text;
						}	
				}
		}

		private void _show()
		{
				// Shows the box through the base Show overload with null texts and the left
				// button's current text.
				Show(
									 	false,
									 	null,
									 	null,
									 	null,
									 	leftButton.text, null,
									 	null, null);
		}
}
