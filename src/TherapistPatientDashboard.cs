/*
 * Shows the selected patient's notes in an editable field whose text the home window reads back
 * when saving.
 */
using UnityEngine;
using Melvidex.CCC;
using UnityEngine.UI;
using TMPro;

public class TherapistPatientDashboard : MonoBehaviour
{
    public TMP_InputField notes;

    public void DisplayPatient(PatientNameDataPair patientNameDataPair)
    {
        notes.text = patientNameDataPair.data.notes;
    }
}
