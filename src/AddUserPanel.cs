/*
 * Form that collects a username and password and passes them to the therapist home window to
 * create a patient account, hiding itself on cancel or confirm.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class AddUserPanel : MonoBehaviour
{
    public TMP_InputField username;
    public TMP_InputField password;
    public Button cancelButton;
    public Button confirmButton;
    public TherapistHomeWindow therapistHome;

    void Awake()
    {
        // Existing cancel listeners are cleared first, so the cancel button only hides the panel.
        cancelButton.onClick.RemoveAllListeners();
        cancelButton.onClick.AddListener(() => this.gameObject.SetActive(false));
        confirmButton.onClick.AddListener(() => AddUser());
    }

    private void AddUser()
    {
        // AddPatient is async void, so the panel hides at once without waiting for the account to
        // be created.
        this.therapistHome.AddPatient(username.text, password.text);
        this.gameObject.SetActive(false);
    }
}
