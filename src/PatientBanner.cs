/*
 * One row in the patient list: a name label set by SetName, plus main and delete buttons wired up
 * by the home window.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PatientBanner : MonoBehaviour
{
    public TextMeshProUGUI textMesh;
    public Button mainButton;
    public Button deleteButton;

    public void SetName(string name)
    {
        this.textMesh.text = name;
    }
}
