/*
 * Pairs a patient's name with their data; data starts as an empty object, with its notes null.
 */
using System;

namespace Melvidex.CCC
{
    [Serializable]
    public class PatientNameDataPair
    {
        public string name;
        public PatientData data = new PatientData();
    }

    [Serializable]
    public class PatientData
    {
        public string notes;
    }
}
