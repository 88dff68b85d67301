using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace AdmissionsPlus.Models.Databases
{
    /// <summary>
    /// A timetable block; classes are placed in blocks through ClassBlock.
    /// </summary>
    public class Block : BaseEntity
    {
        /// <summary>The A+ id of the form.</summary>
        public string AdmissionsPlusApplicationFormId { get; set; }

        /// <summary>The block's name.</summary>
        public string Name { get; set; }

        /// <summary>The block's place in the timetable.</summary>
        public int? Position { get; set; }

        /// <summary>The block's classes.</summary>
        [NotMapped]
        public ObservableCollection<Class> Classes { get; set; }
    }
}
