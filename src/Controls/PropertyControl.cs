/*
 * Builds the input controls for a student's answers to profile properties. Initialize binds this
 * control to a StudentProperty: it reuses the one on the component, or creates one and adds it to
 * the enrolment dialog's student. GeneratePropertyControl writes a value into the component's
 * StudentProperty and picks a concrete control from the property's type name. CurrentPropertyIndex
 * is shared state that most generated controls take and advance, so the order of calls sets their
 * numbering.
 */
using System;
using System.Windows;
using AdmissionsPlus.Models.App;
using AdmissionsPlus.Models.Databases;
using AdmissionsPlus.Views.Controls.PropertyControls;
using Common.Controls;
using Common.Extensions;

namespace AdmissionsPlus.Controls;

public class PropertyControl : BaseControl
{
    public static DependencyProperty ColumnSizeProperty = DependencyProperty.Register("ColumnSize", typeof(int), typeof(BaseWindow), new PropertyMetadata(1));
    public int ColumnSize
    {
        get => (int)GetValue(ColumnSizeProperty);
        set => SetValue(ColumnSizeProperty, value);
    }

    /// <summary>
    /// The answer this control edits; it stays null until Initialize runs, and until then
    /// ReloadData does nothing.
    /// </summary>
    public StudentProperty StudentProperty;
    /// <summary>
    /// Starts at 0, so the first numbered control gets 0, the next 1, and so on.
    /// </summary>
    public int CurrentPropertyIndex;

    /// <summary>
    /// Keeps an existing StudentProperty; only when none is attached is a new one made from the
    /// property's id and code. The new answer joins the properties of the dialog's student, so Save
    /// stores it.
    /// </summary>
    public void Initialize(PropertyComponent propertyComponent)
    {
        StudentProperty = propertyComponent.StudentProperty;

        // This runs before the early return, so PropertyOptions is non-null after every call, even
        // when a StudentProperty was already attached.
        propertyComponent.PropertyOptions ??= [];

        if (StudentProperty != null)
        {
            return;
        }

        // If any link in this chain is null, student is null; the new StudentProperty is still set
        // on the component but is added to no student.
        var student = App.MainWindow?.EnrolmentProcessDialog?.EnrolmentProcessViewModel?.Student;
        StudentProperty = new StudentProperty
        {
            AdmissionsPlusPropertyId = propertyComponent.Property.AdmissionsPlusId,
            Code = propertyComponent.Property?.Code,
            Property = propertyComponent.Property
        };
        propertyComponent.StudentProperty = StudentProperty;
        student?.Properties?.Add(StudentProperty);
    }

    public void ReloadData()
    {
        if (StudentProperty == null) return;

        StudentProperty.IsUpdated = false;
    }

    public PropertyControl GeneratePropertyControl(PropertyComponent propertyComponent, object value)
    {
        // Hidden properties return null before the counter is touched, so they take no index.
        if (!(propertyComponent.SectionProperty?.IsVisibleOnProfile).ToBoolean())
        {
            return null;
        }

        // Dates are rounded and turned into text as day-month-year joined by hyphens, so the
        // controls receive a string, not a DateTime.
        if (value is DateTime dateValue)
        {
            value = dateValue.Round().ToString("dd-MM-yyyy");
        }

        // Unlike Initialize, a StudentProperty created here holds only the value and is not added
        // to any student's properties.
        if (propertyComponent.StudentProperty == null)
        {
            propertyComponent.StudentProperty = new StudentProperty
            {
                Value = value
            };
        }
        else
        {
            propertyComponent.StudentProperty.Value = value;
        }

        // Each case passes the current index and then increments it. state_exam_results takes no
        // index and leaves the counter unchanged, and unknown types fall back to
        // DefaultPropertyControl.
        switch (propertyComponent.Property.Type.ToLowerTrim())
        {
            case "text": return new SingleLineTextPropertyControl(propertyComponent, CurrentPropertyIndex++);
            case "number": return new NumericPropertyControl(propertyComponent, CurrentPropertyIndex++);
            case "currency": return new CurrencyPropertyControl(propertyComponent, CurrentPropertyIndex++);
            case "percent": return new PercentPropertyControl(propertyComponent, CurrentPropertyIndex++);
            case "date": return new DatePickerPropertyControl(propertyComponent, CurrentPropertyIndex++);
            case "boolean": return new BooleanPropertyControl(propertyComponent, CurrentPropertyIndex++);
            case "tick_box": return new TickBoxPropertyControl(propertyComponent, CurrentPropertyIndex++);
            case "single_choice_checkboxes":
            case "one_choice": return new SingleChoicePropertyControl(propertyComponent, CurrentPropertyIndex++);
            case "multiple_choices_checkboxes":
            case "multiple_choices": return new MultipleChoicesPropertyControl(propertyComponent, CurrentPropertyIndex++);
            case "multiple_choices_boolean": return new MultipleAnswersPropertyControl(propertyComponent, CurrentPropertyIndex++);
            case "signature": return new SignaturePropertyControl(propertyComponent, CurrentPropertyIndex++);
            case "textarea": return new MultipleLineTextPropertyControl(propertyComponent, CurrentPropertyIndex++);
            case "state_exam_results": return new StateExamResultsPropertyControl(propertyComponent);
            case "file_input": return new FileInputPropertyControl(propertyComponent, CurrentPropertyIndex++);
            case "multiple_files_input": return new MultipleFilesInputPropertyControl(propertyComponent, CurrentPropertyIndex++);
            default:
                return new DefaultPropertyControl(propertyComponent, CurrentPropertyIndex++);
        }
    }
}
