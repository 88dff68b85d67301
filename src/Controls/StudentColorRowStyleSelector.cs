/*
 * Chooses one of four row styles for a list row from the colour coding of the student it shows.
 * Student and UploadStudent items supply AppColor. Any other item, and any error during selection,
 * gets the white style.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using static AdmissionsPlus.Helpers.Enums;
using AdmissionsPlus.Models.App;
using AdmissionsPlus.Models.Databases;
using Common;

namespace AdmissionsPlus.Controls;

public class StudentColorRowStyleSelector : StyleSelector
{
    public Style HsStudentWhiteColorFilterRowStyle { get; set; }

    public Style HsStudentGreenColorFilterRowStyle { get; set; }

    public Style HsStudentAmberColorFilterRowStyle { get; set; }

    public Style HsStudentRedColorFilterRowStyle { get; set; }


    public override Style SelectStyle(object item, DependencyObject container)
    {
        try
        {
            // White is the starting value, so items of any other type keep it.
            var studentColor = StudentColorCodings.White;

            switch (item)
            {
                case Student student:
                    studentColor = student.AppColor;
                    break;
                case UploadStudent uploadStudent:
                    studentColor = uploadStudent.AppColor;
                    break;
            }

            // Only Green, Amber and Red have their own styles; White and every other enum value
            // fall to the white style.
            switch (studentColor)
            {
                case StudentColorCodings.Green:
                    return HsStudentGreenColorFilterRowStyle;
                case StudentColorCodings.Amber:
                    return HsStudentAmberColorFilterRowStyle;
                case StudentColorCodings.Red:
                    return HsStudentRedColorFilterRowStyle;
                default:
                    return HsStudentWhiteColorFilterRowStyle;
            }
        }
        catch (Exception e)
        {
            // The exception is logged and not rethrown, so the row still gets the white style
            // below.
            Log.Event("Cannot select style for this student", e);
        }

        return HsStudentWhiteColorFilterRowStyle;
    }
}
