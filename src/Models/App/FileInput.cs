/*
 * Pairs a Url string with a Name string on a BaseModel-derived model.
 */
using AdmissionsPlus.Models.Databases;
using Common.Helpers;

namespace AdmissionsPlus.Models.App
{
    public class FileInput : Common.Models.BaseModel
    {
        public string Url { get; set; }

        public string Name { get; set; }
    }
}
