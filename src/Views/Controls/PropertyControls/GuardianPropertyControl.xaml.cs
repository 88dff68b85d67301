/*
 * Renders a read-only profile section listing a student's guardians, one block per guardian,
 * limited to either the main contacts or the rest. When the control loads, LoadData walks the
 * selected guardians. For each one it adds a name heading, then one row per visible property
 * component, choosing the guardian field that matches the component's property code. Rows come
 * from the inherited GeneratePropertyControl through CreatePropertyControl, which drops null
 * results. A coloured border separates guardians, and the inherited CurrentPropertyIndex is reset
 * at each border.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AdmissionsPlus.Controls;
using AdmissionsPlus.Models.App;
using AdmissionsPlus.Models.Databases;
using Common;
using Common.Extensions;
using Common.Shared;

namespace AdmissionsPlus.Views.Controls.PropertyControls {
    public partial class GuardianPropertyControl {
        /// <summary>
        /// The student whose Guardians collection supplies every value. It is read again on each
        /// load, so changes made to it show up the next time Loaded fires.
        /// </summary>
        private readonly Student               _student;
        /// <summary>
        /// Property definitions in display order. The same PropertyComponent objects are reused for
        /// every guardian and are not copied, so any change made to them here (see the emergency
        /// case) is seen by the caller and by later guardians.
        /// </summary>
        private readonly List<PropertyComponent> _propertyComponents;
        /// <summary>
        /// Selects which guardians are shown: true keeps those whose IsMainContact converts to
        /// true, and false keeps all the others.
        /// </summary>
        private readonly bool                    _isMainContacts;

        /// <summary>
        /// Property codes compared with the result of ToLowerTrim on each component's Code. A
        /// constant only matches if it equals that normalized form, and any code not listed here
        /// falls to the default branch.
        /// </summary>
        private const string FIRST_NAME                     = "first_name";
        private const string LAST_NAME                      = "last_name";
        private const string BIRTHDAY                       = "birthday";
        private const string GENDER                         = "gender";
        private const string EMAIL                          = "email";
        private const string EMERGENCY                      = "emergency";
        private const string RECEIVE_PARENTAL_COMMUNICATION = "receive_parental_communication";
        private const string LEGAL_PARENTAL_RESPONSIBILITY  = "legal_parental_responsibility";
        private const string LOGIN_ENABLED                  = "login_enabled";
        private const string SHOULD_RECEIVE_PUPIL_REPORT    = "should_receive_pupil_report";
        private const string SHOULD_RECEIVE_CORRESPONDENCE  = "should_receive_correspondence";
        private const string HAVE_COURT_ORDER               = "have_court_order";
        private const string PRIORITY                       = "priority";
        private const string IS_MAIN_CONTACT                = "is_main_contact";
        private const string TRANSLATOR_REQUIRED            = "translator_required";
        private const string IS_AUTHORIZED_TO_COLLECT       = "is_authorized_to_collect";
        private const string PRIMARY                        = "primary";
        private const string RELATIONSHIP                   = "relationship";
        private const string INITIAL                        = "initial";
        private const string OCCUPATION                     = "occupation";
        private const string NATIONALITY                    = "nationality";
        private const string JOB_TITLE                      = "job_title";
        private const string NI_NUMBER                      = "ni_number";
        private const string COMPANY_NAME                   = "company_name";
        private const string ADDRESS1                       = "address1";
        private const string ADDRESS2                       = "address2";
        private const string ADDRESS3                       = "address3";
        private const string POSTCODE                       = "postcode";
        private const string STREET                         = "street";
        private const string BUILDING_NAME                  = "building_name";
        private const string SUB_BUILDING_NAME              = "sub_building_name";
        private const string POST_TOWN                      = "post_town";
        private const string COUNTY                         = "county";
        private const string COUNTRY                        = "country";
        private const string CONTACT_FIRST_LANGUAGE         = "contact_first_language";
        private const string PLACE_OF_WORK                  = "place_of_work";
        private const string PARENTAL_SALUTATION            = "parental_salutation";
        private const string PARENTAL_ADDRESSEE             = "parental_addressee";

        /// <summary>
        /// Builds the rows for every selected guardian. A null Guardians collection calls
        /// GrdNoData.Show(), but a collection with no matching guardians adds nothing and does not
        /// call it. Any exception is logged at Alert level and stops the build, so rows added
        /// before the failure stay in SpnProperties.
        /// </summary>
        private void LoadData() {
            try {
                if (_student.Guardians == null) {
                    GrdNoData.Show();
                    return;
                }

                // ToList is needed because the loop later calls IndexOf and Count on this filtered
                // result to find the last guardian.
                var guardians = _student.Guardians.Where(g => g.IsMainContact.ToBoolean() == _isMainContacts).ToList();
                foreach (var guardian in guardians) {
                    // Heading with the guardian's legal forename and surname. A null part becomes
                    // empty text in the interpolated string, so a missing surname leaves only the
                    // forename and a trailing space.
                    SpnProperties.Children.Add(new TextBlock {
                        Style      = SharedConstants.STYLE_MEDIUM_TEXT_BLOCK,
                        Text       = $"{guardian.LegalForename} {guardian.LegalSurname}",
                        FontSize   = 16,
                        Foreground = SharedConstants.COLOR_MAIN,
                        Margin     = new Thickness(8, 8, 8, 12)
                    });

                    foreach (var propertyComponent in _propertyComponents) {
                        // Components hidden on the profile are skipped for every guardian, so they
                        // produce no row at all rather than an empty one.
                        if (!propertyComponent.SectionProperty.IsVisibleOnProfile) continue;

                        // Each case passes the matching guardian field to CreatePropertyControl
                        // and uses continue to move to the next component. Values are passed as
                        // object, so whatever type each field has is left for
                        // GeneratePropertyControl to handle.
                        switch (propertyComponent.Property.Code.ToLowerTrim()) {
                            case FIRST_NAME:
                                CreatePropertyControl(propertyComponent, guardian.LegalForename);
                                continue;
                            case LAST_NAME:
                                CreatePropertyControl(propertyComponent, guardian.LegalSurname);
                                continue;
                            case BIRTHDAY:
                                CreatePropertyControl(propertyComponent, guardian.Birthday);
                                continue;
                            case GENDER:
                                CreatePropertyControl(propertyComponent, guardian.Gender);
                                continue;
                            case EMAIL:
                                CreatePropertyControl(propertyComponent, guardian.Email);
                                continue;
                            case EMERGENCY:
                                // Clears the options on the shared component before the value is
                                // passed as a bool, so the emergency row is generated with no
                                // options. Because the component is shared, its options stay
                                // cleared for later guardians and later loads.
                                propertyComponent.PropertyOptions.Clear();
                                CreatePropertyControl(propertyComponent, guardian.Emergency.ToBoolean());
                                continue;
                            case RECEIVE_PARENTAL_COMMUNICATION:
                                CreatePropertyControl(propertyComponent, guardian.IsReceiveParentalCommunication);
                                continue;
                            case LEGAL_PARENTAL_RESPONSIBILITY:
                                CreatePropertyControl(propertyComponent, guardian.IsLegalParentalResponsibility);
                                continue;
                            case LOGIN_ENABLED:
                                // Login-enabled is converted to a bool and then through ToYesNo,
                                // so this row gets that converted value rather than the raw field.
                                // Translator-required below does the same.
                                CreatePropertyControl(propertyComponent, guardian.HasLoginEnabled.ToBoolean().ToYesNo());
                                continue;
                            case SHOULD_RECEIVE_PUPIL_REPORT:
                                CreatePropertyControl(propertyComponent, guardian.ShouldReceivePupilReport);
                                continue;
                            case SHOULD_RECEIVE_CORRESPONDENCE:
                                CreatePropertyControl(propertyComponent, guardian.ShouldReceiveCorrespondence);
                                continue;
                            case HAVE_COURT_ORDER:
                                CreatePropertyControl(propertyComponent, guardian.HaveCourtOrder);
                                continue;
                            case PRIORITY:
                                CreatePropertyControl(propertyComponent, guardian.Priority);
                                continue;
                            case IS_MAIN_CONTACT:
                                CreatePropertyControl(propertyComponent, guardian.IsMainContact);
                                continue;
                            case TRANSLATOR_REQUIRED:
                                CreatePropertyControl(propertyComponent, guardian.IsTranslatorRequired.ToBoolean().ToYesNo());
                                continue;
                            case IS_AUTHORIZED_TO_COLLECT:
                                CreatePropertyControl(propertyComponent, guardian.IsAuthorizedToCollect);
                                continue;
                            case PRIMARY:
                                CreatePropertyControl(propertyComponent, guardian.IsPrimary);
                                continue;
                            case RELATIONSHIP:
                                CreatePropertyControl(propertyComponent, guardian.Relationship);
                                continue;
                            case INITIAL:
                                CreatePropertyControl(propertyComponent, guardian.Initial);
                                continue;
                            case OCCUPATION:
                                CreatePropertyControl(propertyComponent, guardian.Occupation);
                                continue;
                            case NATIONALITY:
                                CreatePropertyControl(propertyComponent, guardian.Nationality);
                                continue;
                            case JOB_TITLE:
                                CreatePropertyControl(propertyComponent, guardian.JobTitle);
                                continue;
                            case NI_NUMBER:
                                CreatePropertyControl(propertyComponent, guardian.NiNumber);
                                continue;
                            case COMPANY_NAME:
                                CreatePropertyControl(propertyComponent, guardian.CompanyName);
                                continue;
                            case ADDRESS1:
                                CreatePropertyControl(propertyComponent, guardian.Address1);
                                continue;
                            case ADDRESS2:
                                CreatePropertyControl(propertyComponent, guardian.Address2);
                                continue;
                            case ADDRESS3:
                                CreatePropertyControl(propertyComponent, guardian.Address3);
                                continue;
                            case POSTCODE:
                                CreatePropertyControl(propertyComponent, guardian.Postcode);
                                continue;
                            case STREET:
                                CreatePropertyControl(propertyComponent, guardian.Street);
                                continue;
                            case BUILDING_NAME:
                                CreatePropertyControl(propertyComponent, guardian.BuildingName);
                                continue;
                            case SUB_BUILDING_NAME:
                                CreatePropertyControl(propertyComponent, guardian.SubBuildingName);
                                continue;
                            case POST_TOWN:
                                CreatePropertyControl(propertyComponent, guardian.PostTown);
                                continue;
                            case COUNTY:
                                CreatePropertyControl(propertyComponent, guardian.County);
                                continue;
                            case COUNTRY:
                                CreatePropertyControl(propertyComponent, guardian.Country);
                                continue;
                            case CONTACT_FIRST_LANGUAGE:
                                CreatePropertyControl(propertyComponent, guardian.ContactFirstLanguage);
                                continue;
                            case PLACE_OF_WORK:
                                CreatePropertyControl(propertyComponent, guardian.PlaceOfWork);
                                continue;
                            case PARENTAL_SALUTATION:
                                CreatePropertyControl(propertyComponent, guardian.ParentalSalutation);
                                continue;
                            case PARENTAL_ADDRESSEE:
                                CreatePropertyControl(propertyComponent, guardian.ParentalAddressee);
                                continue;
                            default:
                                // Codes with no fixed guardian field are looked up among the
                                // component's related student properties by matching
                                // AdmissionsPlusModelId to this guardian's AdmissionsPlusId. The
                                // first match wins, and a null collection or no match passes null
                                // as the value.
                                var relatedStudentProperty = propertyComponent.RelatedStudentProperties?.FirstOrDefault(p => p.AdmissionsPlusModelId == guardian.AdmissionsPlusId);
                                CreatePropertyControl(propertyComponent, relatedStudentProperty?.Value);
                                continue;
                        }
                    }
                    
                    // Adds a separator after every guardian except the last. With three guardians,
                    // indexes 0 and 1 get a border and index 2 does not, giving two borders.
                    if (guardians.IndexOf(guardian) != guardians.Count - 1) {
                        SpnProperties.Children.Add(new Border {
                            Height = 3,
                            Background = SharedConstants.COLOR_PRIMARY,
                            CornerRadius = new CornerRadius(2),
                            Margin = new  Thickness(32,24, 32, 24),
                            HorizontalAlignment = HorizontalAlignment.Stretch
                        });
                        // Resets the inherited row counter at each separator, so the next
                        // guardian's rows are generated with the counter starting again from zero
                        // instead of continuing from the previous guardian's count.
                        CurrentPropertyIndex = 0;
                    }
                }
            }
            catch (Exception ex) {
                // Catches anything thrown while building rows, including a failure inside
                // GeneratePropertyControl, and logs it instead of letting it leave the Loaded
                // handler.
                Log.Event("Cannot generate guardian property control", ex, SharedEnums.LogLevel.Alert);
            }
        }

        /// <summary>
        /// Wraps the inherited generator: a null result adds no row, otherwise the control is
        /// appended to SpnProperties in call order, which sets the on-screen order.
        /// </summary>
        private void CreatePropertyControl(PropertyComponent propertyComponent, object value) {
            var control = GeneratePropertyControl(propertyComponent, value);
            if (control == null) return;

            SpnProperties.Children.Add(control);
        }


        /// <summary>
        /// Stores the student and the component list by reference without building anything; rows
        /// are created only by the Loaded handler. ColumnSize and the title column width are set
        /// from shared constants before any row is generated.
        /// </summary>
        public GuardianPropertyControl(Student student, List<PropertyComponent> propertyComponents, bool isMainContacts = true) {
            InitializeComponent();
            ColumnSize = Helpers.Constants.PROPERTY_MAX_COLUMN_SIZE;
            CdPropertyTitle.Width = new GridLength(Helpers.Constants.SIZE_PROPERTY_TITLE_WIDTH);
            _student            = student;
            _propertyComponents = propertyComponents;
            _isMainContacts     = isMainContacts;
        }
        
        private void GuardianPropertyControl_OnLoaded(object sender, RoutedEventArgs e) {
            // Rows are built on Loaded, not in the constructor, so the template parts and the
            // base-class state are ready. Loaded can fire more than once, so earlier rows are cleared.
            SpnProperties.Children.Clear();
            LoadData();
        }
        
    }
}
