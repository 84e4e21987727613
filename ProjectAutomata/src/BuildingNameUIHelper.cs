/*
 * Shows a building's panel name in the attached input field and lets the controlling player rename
 * it. InitRoutine waits frame by frame for building, fills the field, and destroys the field when
 * another actor controls the building. Update then finds no field and returns. Otherwise Update
 * resyncs the text except while the field is focused, and OnEditString forwards edits.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace ProjectAutomata
{
  public class BuildingNameUIHelper : MonoBehaviour
  {
    public Building building;

    private TMP_InputField _inputField;

    private TMP_InputField inputField
    {
      get
      {
        if (_inputField == null)
        {
          _inputField = GetComponent<TMP_InputField>();
        }

        return _inputField;
      }
    }

    public void Awake()
    {
      this.StartCoroutine(InitRoutine());
    }

    public void Update()
    {
      if (inputField == null)
      {
        return;
      }

      if (this.building == null || inputField.isFocused)
      {
        return;
      }

      inputField.text = building.buildingPanelName;
    }

    public void OnEditString(string str)
    {
      if (str != this.building.buildingName)
      {
        building.SetBuildingName(str);
      }
    }


    private IEnumerator InitRoutine()
    {
      while (building == null)
      {
        yield return new WaitForEndOfFrame();
      }

      inputField.text = building.buildingPanelName;

      if (building.GetControlledBy() != Player.activeActor)
      {
        Destroy(GetComponent<TMP_InputField>());
      }
    }
  }
}
