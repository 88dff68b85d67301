/*
 * Edits a multi-line text property that switches between a read-only view and an edit mode. The
 * constructor loads the stored or default YAML value, deserializes it, and SetValueData shows it
 * as a link when it is a URL or as text otherwise. Clicking the edit control sets IsEditing,
 * registers this control as the dialog's ActivePropertyControl and unlocks the text box. Enter,
 * Tab or losing focus while editing calls ConfirmValue, which serializes the text back to YAML and
 * stores it. IsEditing is the shared flag that decides the highlight colour and whether a focus
 * loss commits.
 */
using AdmissionsPlus.Controls;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using YamlDotNet.Serialization;
using AdmissionsPlus.Models.App;
using Common;
using Common.Extensions;
using Common.Helpers;
using Common.Shared;
using Humanizer;
using System;

namespace AdmissionsPlus.Views.Controls.PropertyControls;
///// <summary>
///// Interaction logic for MultipleLineTextPropertyControl.xaml
///// </summary>
public partial class MultipleLineTextPropertyControl : PropertyControl
{
    /// <summary>
    /// True from an edit click or ClearValues until ConfirmValue runs.
    /// </summary>
    public bool IsEditing = false;

    /// <summary>
    /// Writes the YAML form into StudentProperty.Value when there is a student property, then picks
    /// the display mode from the plain string.
    /// </summary>
    private void SetValueData(string valueData, string yamlValue)
    {
        if (this.StudentProperty != null)
        {
            this.StudentProperty.Value = yamlValue;
        }

        if (valueData.IsValidUrl())
        {
            this.TxbxValue.Hide();

            this.TxbxUrl.Tag = valueData;
            this.TxbxUrl.Text = valueData.ToUrlFileName();
            this.TxbxUrl.Show();

            // In link mode the edit control is hidden as well, so a URL value cannot be opened for
            // inline editing.
            this.CtcEditValues.Hide();
        }
        else
        {
            this.TxbxValue.Show();
            this.TxbxValue.Text = valueData;

            this.TxbxUrl.Hide();
        }
    }

    /// <summary>
    /// Being async void, this returns to its caller at the first await; focus handling and storing
    /// the value happen only after the delay.
    /// </summary>
    public async void ConfirmValue()
    {
        this.IsEditing = false;

        this.CtcEditValues.Show();
        this.CtcClearValues.Hide();

        App.MainWindow.EnrolmentProcessDialog.ActivePropertyControl = null;

        await ThreadHelpers.Sleep(100.Milliseconds());

        this.TxbxValue.IsReadOnly = true;
        // Right padding keeps text clear of the action panel; a 60-pixel panel gives 64. While the
        // panel is collapsed its ActualWidth is 0, so the padding is 4.
        this.TxbxValue.Padding = new Thickness()
        {
            Left = 8,
            Top = 8,
            Right = (this.SpnActions.ActualWidth + 4),
            Bottom = 8,
        };

        // IsEditing is already false here, so the LostFocus raised by clearing focus returns early
        // instead of calling ConfirmValue again.
        FocusManager.SetFocusedElement(this, this);
        Keyboard.ClearFocus();
        this.BdrHighlight.Hide(true);
        this.BdrHighlight.BorderBrush = SharedConstants.COLOR_BLOCK_BORDER;

        // Convert string to yaml
        var yamlString = new SerializerBuilder().Build().Serialize(this.TxbxValue.Text);
        this.SetValueData(this.TxbxValue.Text, yamlString);
    }

    /// <summary>
    /// Empties the value and stays in edit mode, swapping the edit control for the clear control
    /// and focusing the box.
    /// </summary>
    public async void ClearValues()
    {
        this.IsEditing = true;

        await ThreadHelpers.Sleep(100.Milliseconds());

        this.CtcClearValues.Show();
        this.CtcEditValues.Hide();

        App.MainWindow.EnrolmentProcessDialog.ActivePropertyControl = this;

        // The empty string is also written to StudentProperty.Value, so clearing discards the
        // stored value at once.
        SetValueData(string.Empty, string.Empty);
        this.TxbxValue.Focus();
        this.TxbxValue.IsReadOnly = false;
        this.TxbxValue.CaretIndex = this.TxbxValue.Text.Length;

        this.TxbxValue.Padding = new Thickness()
        {
            Left = 8,
            Top = 8,
            Right = (this.SpnActions.ActualWidth + 4),
            Bottom = 8,
        };
    }

    public MultipleLineTextPropertyControl(PropertyComponent propertyComponent, int currentPropertyIndex)
    {
        this.InitializeComponent();

        this.Initialize(propertyComponent);
        this.SpnActions.Visibility = ControlExtensions.ToVisibility(false);
        this.ColumnSize = 1;

        this.GrdContainer.Background = (currentPropertyIndex % 2 == 0 ? SharedConstants.COLOR_SEPARATOR_BACKGROUND : SharedConstants.COLOR_WHITE);
        this.CdPropertyTitle.Width = new System.Windows.GridLength(Helpers.Constants.SIZE_PROPERTY_TITLE_WIDTH);
        this.TxblTitle.Text = propertyComponent.SectionProperty.CustomName.IsNotNullOrWhiteSpace() ? propertyComponent.SectionProperty.CustomName : propertyComponent.SectionProperty.Name;

        var yamlValue = StudentProperty?.ValueData != null && !StudentProperty.ValueData.IsNullOrWhiteSpace() ? StudentProperty.ValueData : propertyComponent.Property?.DefaultValue ?? string.Empty;
        var valueString = new DeserializerBuilder().Build().Deserialize<string>(yamlValue);
        this.SetValueData(valueString, yamlValue);
    }

    private void MultipleLineTextPropertyControl_OnMouseEnter(object sender, MouseEventArgs e)
    {
        this.BdrHighlight.Show();
        // The border is accent-coloured while editing and plain otherwise.
        this.BdrHighlight.BorderBrush = !this.IsEditing ? SharedConstants.COLOR_BLOCK_BORDER : SharedConstants.COLOR_ACCENT;
    }

    private void MultipleLineTextPropertyControl_OnMouseLeave(object sender, MouseEventArgs e)
    {
        // During editing the highlight stays visible after the pointer leaves.
        if (!this.IsEditing)
        {
            this.BdrHighlight.Hide(true);
        }
    }

    private void MultipleLineTextPropertyControl_OnLoaded(object sender, RoutedEventArgs e)
    {
        this.TxbxValue.Padding = new Thickness()
        {
            Left = 8,
            Top = 8,
            Right = (this.SpnActions.ActualWidth + 4),
            Bottom = 8,
        };
    }

    private void MultipleLineTextPropertyControl_OnGotFocus(object sender, RoutedEventArgs e)
    {
        this.TxbxValue.Padding = new Thickness()
        {
            Left = 8,
            Top = 8,
            Right = (this.SpnActions.ActualWidth + 4),
            Bottom = 8,
        };
    }

    private void MultipleLineTextPropertyControl_OnLostFocus(object sender, RoutedEventArgs e)
    {
        // Only a focus loss during editing commits the value.
        if (!this.IsEditing)
        {
            return;
        }

        this.ConfirmValue();
    }

    /// <summary>
    /// Enters edit mode after a short delay, swaps the action controls and shows the accent
    /// highlight.
    /// </summary>
    private async void CtcEditValues_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        Log.Event($"ContentControl EditValues is OnPreviewMouseLeftButtonDown.");

        await ThreadHelpers.Sleep(100.Milliseconds());

        App.MainWindow.EnrolmentProcessDialog.ActivePropertyControl = this;

        this.IsEditing = true;

        this.CtcEditValues.Hide();
        this.CtcClearValues.Show();

        this.BdrHighlight.BorderBrush = SharedConstants.COLOR_ACCENT;
        this.BdrHighlight.Show();
        // The box is unlocked and focused only in text mode; in link mode it stays hidden.
        if (this.TxbxValue.IsVisible)
        {
            await ThreadHelpers.Sleep(100.Milliseconds());

            this.TxbxValue.IsReadOnly = false;
            this.TxbxValue.Focus();
            this.TxbxValue.CaretIndex = this.TxbxValue.Text.Length;

            this.TxbxValue.Padding = new Thickness()
            {
                Left = 8,
                Top = 8,
                Right = (this.SpnActions.ActualWidth + 4),
                Bottom = 8,
            };

            // IsUpdated is set only when text editing actually began.
            if (this.StudentProperty is not null) this.StudentProperty.IsUpdated = true;
        }
    }

    private void CtcClearValues_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        Log.Event($"ContentControl ClearValues is OnPreviewMouseLeftButtonDown.");
        this.ClearValues();
    }

    private void TxbxValue_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == System.Windows.Input.Key.Return)
        {
            // Only Shift alone counts as Shift+Enter; with another modifier held, such as
            // Ctrl+Shift+Enter, the value is confirmed instead.
            if (Keyboard.Modifiers == ModifierKeys.Shift)
            {
                // If Shift is pressed + Enter, insert a newline
                var caretIndex = this.TxbxValue.CaretIndex;
                this.TxbxValue.Text = this.TxbxValue.Text.Insert(caretIndex, Environment.NewLine);
                // The caret moves past the inserted line break; with a two-character newline and
                // the caret at 5, it ends at 7.
                this.TxbxValue.CaretIndex = caretIndex + Environment.NewLine.Length;
                // Marking the key handled stops the text box from processing Enter itself.
                e.Handled = true;
            }
            else
            {
                // If only Enter is pressed, handle the action
                this.ConfirmValue();
                e.Handled = true;
            }
        }

        if (e.Key == Key.Tab)
        {
            // Tab commits the value instead of moving focus to the next control.
            this.ConfirmValue();
            e.Handled = true; // Prevent default Tab behavior
        }
    }

    private void TxbxUrl_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        Log.Event($"TextBlock Value is OnPreviewMouseLeftButtonDown.");
        try
        {
            var textBlock = sender as TextBox;
            // Opens the Tag value only when it is non-blank and a valid URL; anything else ends
            // the handler quietly.
            if (textBlock?.Tag == null || textBlock.Tag.ToString().IsNullOrWhiteSpace() || !textBlock.Tag.ToString().IsValidUrl())
            {
                return;
            }

            // The shell opens the address with its default handler, and any exception is only
            // logged.
            Process.Start(new ProcessStartInfo(textBlock.Tag.ToString()) { UseShellExecute = true });
        }
        catch (System.Exception exception)
        {
            Log.Event($"Cannot open url", exception);
        }
    }
}
