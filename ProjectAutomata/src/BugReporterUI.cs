/*
 * Drives a bug report form. Send starts SendRoutine, which validates the fields, optionally
 * captures a screenshot with the form hidden, builds a savegame, gets a request from BugReporter,
 * sends it and shows either the success panel or the error panel. A non-null _request marks an
 * upload in progress: it blocks new sends and lets Update copy the upload progress. uploadState
 * holds the text of the current step and is cleared after a request completes, by Clear and on
 * disable.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

namespace ProjectAutomata
{
  public class BugReporterUI : MonoBehaviour
  {
    private const string SAVEGAME_NAME = "Savegame.sav";

    [Header("Form Config")]
    public bool validation = true;
    public bool sendScreenshot;

    [Header("UI Reference")]
    public BugReporter bugreporter;
    public RectTransform responseOkRect;
    public RectTransform responseErrorRect;
    public TMP_Text responseErrorText;
    public TMP_InputField titleField;
    public TMP_InputField nameField;
    public TMP_InputField emailField;
    public TMP_InputField descriptionField;
    public CanvasGroup canvasGroup;

    [Header("Validation")]
    public int titleMinLength = 10;
    public int nameMinLength = 10;
    public int descriptionMinLength = 30;

    [Header("Runtime Text")]
    [TextArea]
    public string creatingSavegameString = "Creating Savegame";
    [TextArea]
    public string uploadingReportString = "Uploading Report";

    /// <summary>
    /// These templates go through string.Format. A template whose placeholders cannot be filled is
    /// shown as raw text instead of throwing.
    /// </summary>
    [TextArea]
    public string validationError = "Invalid form data: {0}";
    [TextArea]
    public string fieldLengthError = "'{0}' has to be at least {1} characters long";
    [Multiline]
    public string titleFieldName = "Title";
    [Multiline]
    public string nameFieldName = "Username";
    [Multiline]
    public string descriptionFieldName = "Description";
    [TextArea]
    public string networkError = "Network Error: {0} {1}";
    [TextArea]
    public string genericError = "Unknown error!";

    [Header("DEBUG")]
    public float uploadProgress = 0;

    /// <summary>
    /// Set only once the request has been built, and cleared after it completes or on disable.
    /// </summary>
    private UnityWebRequest _request;

    public bool isUploading
    {
      get { return _request != null; }
    }

    public string uploadState { get; private set; }
    /// <summary>
    /// Also true while a step text is set, which covers the savegame step before _request exists.
    /// </summary>
    public bool showUploadState { get { return isUploading || !String.IsNullOrEmpty(uploadState); } }

    public void SetSendScreenshot(bool sendScreenshot)
    {
      this.sendScreenshot = sendScreenshot;
    }

    public void Send()
    {
      if (isUploading)
      {
        return;
      }

      StartCoroutine(SendRoutine());
    }

    private Texture2D CaptureScreenshot()
    {
      // ReadPixels copies the current render target into this RGB24 texture, and Apply commits the
      // pixels so the texture can be JPEG-encoded.
      Texture2D screenshot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
      screenshot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
      screenshot.Apply();

      return screenshot;
    }

    private IEnumerator SendRoutine()
    {
      if (validation && !Validate())
      {
        yield break;
      }

      Texture2D screenshot = null;
      if (sendScreenshot)
      {
        // Hide Ui so we can capture the actual screen without the Ui on top
        canvasGroup.alpha = 0;
        // The alpha change has to reach a rendered frame before the capture, so the routine waits
        // for the end of the frame before reading pixels.
        yield return new WaitForEndOfFrame();

        // The finally block restores the alpha even when the capture throws, so the form never
        // stays invisible.
        try
        {
          screenshot = CaptureScreenshot();
        }
        catch (Exception ex)
        {
          Debug.LogException(ex);
          ShowError(genericError);
          yield break;
        }
        finally
        {
          // Show Ui again
          canvasGroup.alpha = 1;
        }

        // Waits one more frame so the restored form is drawn before the savegame work starts.
        yield return null;
      }

      uploadProgress = 0;
      uploadState = creatingSavegameString;
      // A realtime wait still passes when the time scale is zero. It also lets the step text
      // render before the synchronous savegame build below.
      yield return new WaitForSecondsRealtime(0.2f);

      try
      {
        // A failure here shows the generic error and leaves _request null, so another Send is
        // accepted afterwards.
        byte[] savegame = Savegame.Serialize(ManagerBehaviour<SavegameManager>.instance.CreateSavegame(), SavegameHeader.Create(SAVEGAME_NAME));
        _request = bugreporter.ReportBug(titleField.text, descriptionField.text, nameField.text, emailField.text, savegame, screenshot);
      }
      catch (Exception ex)
      {
        Debug.LogException(ex);
        ShowError(genericError);
        yield break;
      }

      uploadState = uploadingReportString;
      yield return _request.SendWebRequest();

      if (!_request.isNetworkError && !_request.isHttpError)
      {
        responseOkRect.gameObject.SetActive(true);
      }
      else
      {
        // The response code and error text fill the two placeholders of networkError.
        ShowError(networkError, _request.responseCode, _request.error);
      }

      _request = null;
      uploadState = string.Empty;
    }

    private bool Validate()
    {
      // Stops at the first failing field, so only one error is shown and later fields stay
      // untrimmed.
      return ValidateField(titleField, titleMinLength, titleFieldName)
        && ValidateField(nameField, nameMinLength, nameFieldName)
        && ValidateField(descriptionField, descriptionMinLength, descriptionFieldName);
    }

    private bool ValidateField(TMP_InputField input, int minLength, string fieldName)
    {
      // Writes the trimmed text back into the field. For example, a title of "  Crash  " becomes 5
      // characters, below the default minimum of 10, and the error reads 'Title' has to be at
      // least 10 characters long inside validationError.
      input.text = input.text.Trim();
      if (input.text.Length < minLength)
      {
        string msg;
        try
        {
          msg = String.Format(fieldLengthError, fieldName, minLength);
        }
        catch (FormatException)
        {
          msg = fieldLengthError;
        }

        ShowError(validationError, msg);
        return false;
      }
      return true;
    }

    private void ShowError(string error, params object[] formatParams)
    {
      string err;
      try
      {
        err = string.Format(error, formatParams);
      }
      catch (FormatException)
      {
        err = error;
      }

      responseErrorText.text = err;
      responseErrorRect.gameObject.SetActive(true);
    }

    /// <summary>
    /// Clears the form input, but keeps name and contact.
    /// </summary>
    public void Clear()
    {
      titleField.text = string.Empty;
      descriptionField.text = string.Empty;
      uploadState = string.Empty;
    }

    private void OnDisable()
    {
      Clear();
      StopAllCoroutines();
      // Dropping the reference clears isUploading, so Send works again after the object is
      // re-enabled.
      _request = null;
    }

    private void Update()
    {
      if (isUploading)
      {
        uploadProgress = _request.uploadProgress;
      }
    }
  }
}
