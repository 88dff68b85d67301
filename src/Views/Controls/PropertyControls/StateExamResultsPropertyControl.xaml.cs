/*
 * Shows one student property as a read-only text row. The title comes from the section property,
 * and the value is parsed as a YAML scalar string before it is put in TxbxValue; the value is the
 * student's stored data, or else the property's default.
 */
using AdmissionsPlus.Controls;
using AdmissionsPlus.Models.App;
using Common.Extensions;
using System.Windows;
using AdmissionsPlus.Models.Databases;
using YamlDotNet.Serialization;

namespace AdmissionsPlus.Views.Controls.PropertyControls
{
    public partial class StateExamResultsPropertyControl : PropertyControl
    {
        public StateExamResultsPropertyControl(PropertyComponent propertyComponent)
        {
            InitializeComponent();
            Initialize(propertyComponent);
            ColumnSize = 1;

            CdPropertyTitle.Width = new GridLength(Helpers.Constants.SIZE_PROPERTY_TITLE_WIDTH);

            TxblTitle.Text = propertyComponent.SectionProperty.CustomName.IsNotNullOrWhiteSpace() ? propertyComponent.SectionProperty.CustomName : propertyComponent.SectionProperty.Name;

            // StudentProperty is read only after Initialize has run. A blank ValueData falls back
            // to DefaultValue, and a missing default falls back to an empty string.
            string value = (StudentProperty?.ValueData != null && !StudentProperty.ValueData.IsNullOrWhiteSpace()) ? StudentProperty.ValueData : propertyComponent.Property?.DefaultValue ?? string.Empty;

            // YAML deserializer
            var deserializer = new DeserializerBuilder()
                .Build();

            var result = deserializer.Deserialize<string>(value);
            
            TxbxValue.Text = result;
        }
    }
}
