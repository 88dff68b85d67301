/*
 * Pairs a Text string with a non-nullable DateTime Value, which defaults to DateTime.MinValue.
 */
using AdmissionsPlus.Models.Databases;
using Common.Helpers;
using System;

namespace AdmissionsPlus.Models.App
{
    public class ReceivedDate : Common.Models.BaseModel
    {
        public string Text { get; set; }

        public DateTime Value { get; set; }
    }
}
