/*
 * Maps one page of grade conversions from the live-sync JSON. Each record turns one text grade
 * into up to two numeric grades.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace AdmissionsPlus.Models.LiveSync
{
    public class LiveConversionGrades
    {
        [JsonProperty("page")]
        public int CurrentPage { get; set; }

        [JsonProperty("total_page")]
        public int TotalPages { get; set; }

        [JsonProperty("total_records")]
        public int TotalRecords { get; set; }

        [JsonProperty("data")]
        public List<LiveConversionGrade> UpdatedConversionGrades { get; set; }
    }

    public class LiveConversionGrade
    {
        [JsonProperty("id")]
        public string AdmissionsPlusConversionGradeId { get; set; }

        /// <summary>
        /// Kept as text while both converted values are numbers, so the source grade can hold
        /// letters.
        /// </summary>
        [JsonProperty("origin_grade")]
        public string OriginGrade { get; set; }

        /// <summary>
        /// Both converted grades are double?, so either one may be missing and read as null.
        /// </summary>
        [JsonProperty("converted_grade")]
        public double? ConvertedGradeFirst { get; set; }

        [JsonProperty("converted_grade_2")]
        public double? ConvertedGradeSecond { get; set; }
    }
}
