/*
 * Customizes the collection editor form used by the point and tab editors. Once the form loads, it
 * hides the help button, fixes the border and replaces the built-in English captions of labels and
 * buttons with AnnStrings texts. Controls are found by walking the form's children and their
 * children. Labels and buttons are matched by their current text, and two helper controls by their
 * type name.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Design;
using System.ComponentModel.Design.Serialization;
using System.ComponentModel.Design;


namespace ZaldeRix.Annotation.PropertyGridSupport
{
	#region Class WrappingCollectionEditor

	class WrappingCollectionEditor<T> : CollectionEditor
	{
        public WrappingCollectionEditor(Type t)
            : base(t)
		{
		}

        protected override CollectionForm CreateCollectionForm()
        {
            CollectionForm collform = base.CreateCollectionForm();

            // The handler runs when the form loads, before it is first shown.
            collform.Load += new EventHandler((sender, e) =>
            {
                collform.HelpButton = false;
                // FixedSingle keeps the user from resizing the form by dragging its border.
                collform.FormBorderStyle = FormBorderStyle.FixedSingle;

                // strings 
                string strCaptionText = AnnStrings.CollEditCaption;
                string strMembersText = AnnStrings.CollEditMembers;
                string propertiesText = AnnStrings.CollEditProperties;
                string strAddButtonText = AnnStrings.CollEditAdd;
                string strRemoveButtonText = AnnStrings.CollEditRemove;
                string strOkButtonText = AnnStrings.CollEditOK;
                string strCancelButtonText = AnnStrings.CollEditCancel;

                collform.Text = strCaptionText;
                // Starts as a detached label so the selection handlers below have a target even if
                // no properties label is found. The handlers capture the variable, not its value,
                // so they use whichever label is assigned last, even one found after they were
                // attached.
                Label lblProperties = new Label();

                // Only two levels are searched: the form's direct children and their children,
                // plus the buttons of any TableLayoutPanel found at the second level.
                foreach (Control ctl in collform.Controls)
                    foreach (Control childctl in ctl.Controls)
                    {
                        // local "members" label
                        if (childctl.GetType() == typeof(Label) && childctl.Text == "&Members:")
                            childctl.Text = strMembersText;

                        // local "properties" label, keep the reference for later.
                        if (childctl.GetType() == typeof(Label) &&
                            (childctl.Text.Contains("&properties") || childctl.Text.Contains("&Properties")))
                        {
                            // If several labels match, the last one found is the one the handlers
                            // update.
                            lblProperties = childctl as Label;
                            lblProperties.Text = propertiesText;
                        }

                        // A hook to change it for the member list
                        if (childctl.GetType().ToString() == "System.ComponentModel.Design.CollectionEditor+FilterListBox")
                            (childctl as ListBox).SelectedIndexChanged +=
                                new EventHandler((sndr, ea) => lblProperties.Text = propertiesText);

                        // a hook to change it for the designer.
                        if (childctl.GetType().ToString() == "System.Windows.Forms.Design.VsPropertyGrid")
                            (childctl as PropertyGrid).SelectedGridItemChanged +=
                                new SelectedGridItemChangedEventHandler(
                                    (sndr, segichd) => lblProperties.Text = propertiesText);

                        // hack: this way of identifying works better than the comparison with "Windows.Forms.Button" or things like that
                        if (childctl.GetType() == typeof(TableLayoutPanel))
                            foreach (Control buttonctl in childctl.Controls)
                            {
                                // The Add button is also matched when it is a subclass of Button;
                                // the other three must be exactly Button.
                                if (buttonctl.GetType() == typeof(Button) || 
                                    buttonctl.GetType().IsSubclassOf(typeof(Button)))
                                    if (buttonctl.Text == "&Add")
                                        buttonctl.Text = strAddButtonText;
                                if (buttonctl.GetType() == typeof(Button) && buttonctl.Text == "&Remove")
                                    buttonctl.Text = strRemoveButtonText;
                                if (buttonctl.GetType() == typeof(Button) && buttonctl.Text == "OK")
                                    buttonctl.Text = strOkButtonText;
                                if (buttonctl.GetType() == typeof(Button) && buttonctl.Text == "Cancel")
                                    buttonctl.Text = strCancelButtonText;
                            }
                    }
            });

            // The form is returned before it loads, so the texts change only when the Load handler
            // runs.
            return collform;
        }
	}
	#endregion
}
