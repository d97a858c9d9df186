using System.Windows.Forms;

namespace ZaldeRix.Dialogs
{
	/// <summary>
	/// PixDialgLocalizer for dialog localzier
	/// </summary>
	internal class PixDialogLocalizer
	{
		/// <summary>
		/// Localize form and controls
		/// </summary>
		/// <param name="form">form </param>
		public static void LocalizeForm(Form form)
		{
			form.Text = LocalizeText( form.Text );
			// Only direct children are visited. Nested controls are reached only through GroupBox
			// and Panel.
			foreach ( Control item in form.Controls )
			{
				LocalizeOneControl( item );
			}
		}

		/// <summary>
		/// Localize the text
		/// </summary>
		/// <param name="text">the text</param>
		/// <returns>string of text</returns>
		public static string LocalizeText(string text)
		{
			return PixLocalizer.Loc( text );
		}

		/// <summary>
		/// Localize one child control
		/// </summary>
		/// <param name="control">the control</param>

		public static void LocalizeOneControl(Control control)
		{
			// Matching is on the exact type name, so a subclass falls to default and its children
			// are not visited.
			string str = control.GetType().Name;
			switch ( str )
			{
					// TabControl
				case "TabControl":
					// Only the page text and tooltip are localized, not the controls on a page.
					foreach (TabPage item in ((TabControl)control).TabPages)
					{
						item.Text = LocalizeText( item.Text );
						item.ToolTipText = LocalizeText( item.ToolTipText );
					}
					break;

					// GroupBox
				case "GroupBox":
					control.Text = LocalizeText( control.Text );
					foreach (Control item in control.Controls)
					{
						LocalizeOneControl( item );
					}
					break;

					// Panel
				case "Panel":

					foreach (Control item in control.Controls)
					{
						LocalizeOneControl( item );
					}
					break;

				// Every unmatched type gets only its own Text localized.
				case "MainMenu" :
				case "Label":
				case "CheckBox":
				case "TextBox":
				default:
					control.Text = LocalizeText( control.Text );
					break;
			}

		}

		/// <summary>
		/// Default construct for PixDialogLocalizer
		/// </summary>
		public PixDialogLocalizer()
		{
		}
	}
}
