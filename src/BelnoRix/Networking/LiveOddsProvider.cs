/*
 * Connects to a live odds socket service, asks it to activate one sport event, and feeds the odds
 * histories that come back into a LiveOddsData. Activate serializes the token and event key, sends
 * them and leaves the state Activating. The next incoming message without an 'oddsHistory' key
 * completes activation and runs the queued success callbacks. An error or a failed validation runs
 * the queued error callbacks and resets the state to Inactive. Release closes the socket once and
 * reports through Released.
 */
namespace BelnoRix.Networking
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Text;
  using UnityEngine;
  using UnityLibrary.Additions;
  using UnityLibrary.Network;
  using UnityLibrary.Serialization;

  public class LiveOddsProvider : IControlledLiveOddsProvider, ILiveOddsProvider
  {
    private LiveOddsData liveOddsData = new LiveOddsData();
    private string token;
    /// <summary>
    /// Optional check run on every incoming message; a non-empty returned string is handled as a
    /// connection error.
    /// </summary>
    private Func<string, string> onValidate;

    private IControlledDataSerializer serializer;

    private ISocketConnection connection;
    private bool isReleased;
    private LiveOddsProviderActivationState activationState;
    /// <summary>
    /// Callbacks waiting on the current activation; both lists are emptied together when it
    /// succeeds or fails.
    /// </summary>
    private List<Action> onActivateSuccess = new List<Action>();
    private List<Action<string>> onActivateError = new List<Action<string>>();

    public event Action<SocketConnectionState> ConnectionStateChanged;
    public event Action<IControlledLiveOddsProvider> Released;
    public event Action Activated;

    public LiveOddsProvider(Uri uri, int requestTimeout, string token, Func<string, string> onValidate)
    {
      this.onValidate = onValidate;
      this.token = token;
      connection = new SocketConnection(uri, requestTimeout, "LiveOddsConnection");
      connection.StateChanged += OnConnectionStateChanged;
      connection.Message += OnConnectionMessage;
      connection.Error += OnConnectionError;
    }

    public SocketConnectionState ConnectionState
    {
      get { return connection.State; }
    }

    ILiveOddsData ILiveOddsProvider.Data
    {
      get { return liveOddsData; }
    }

    LiveOddsProviderActivationState ILiveOddsProvider.ActivationState
    {
      get { return activationState; }
    }

    /// <summary>
    /// Unhooks the connection handlers before Release, so a closing socket no longer calls back
    /// into this object.
    /// </summary>
    ~LiveOddsProvider()
    {
      connection.StateChanged -= OnConnectionStateChanged;
      connection.Message -= OnConnectionMessage;
      connection.Error -= OnConnectionError;
      Release();
    }

    /// <summary>
    /// Affects only later Activate calls; an activation already sent keeps the old token.
    /// </summary>
    public void SetToken(string token)
    {
      this.token = token;
    }

    public bool Open(Action onSuccess, Action<string> onError)
    {
      return connection.Open(onSuccess, onError);
    }

    public bool Activate(ISportEventKey eventKey, Action onSuccess, Action<string> onError)
    {
      if (activationState == LiveOddsProviderActivationState.Active || activationState == LiveOddsProviderActivationState.Activating)
      {
        string error = "LiveOddsConnection can not be activated because it is already activated";
        Debug.LogWarning(error);
        onError.SendEvent(error);
        return false;
      }

      string message;
      if (!JsonSerializer.Serialize(new ActivateDTO(token, eventKey), out message))
      {
        string error = string.Format("LiveOddsConnection can not be activated because failed to serialize token and '{0}'", eventKey);
        Debug.LogWarning(error);
        onError.SendEvent(error);
        return false;
      }

      Debug.LogFormat("LiveOddsConnection activation: '{0}'", eventKey);

      // Contains compares delegates, so the same callback passed twice is queued once.
      if (onSuccess != null && !onActivateSuccess.Contains(onSuccess))
      {
        onActivateSuccess.Add(onSuccess);
      }

      if (onError != null && !onActivateError.Contains(onError))
      {
        onActivateError.Add(onError);
      }

      // Set before sending so that a reply to this message finds the provider in Activating.
      activationState = LiveOddsProviderActivationState.Activating;
      bool ok = connection.SendMessage(message);
      if (!ok)
      {
        string error = string.Format("LiveOddsConnection can not be activated due to failed to send activation message for '{0}'", eventKey);
        Debug.LogWarning(error);
        onError.SendEvent(error);
        return false;
      }
      return true;
    }

    public void Release()
    {
      if (isReleased)
      {
        return;
      }
      isReleased = true;

      if (connection.State != SocketConnectionState.Closed && connection.State != SocketConnectionState.Closing)
      {
        // Released fires from the close callback, after the socket has closed; if the socket is
        // already closed or closing, it fires at once.
        connection.Close((id, message) => { Released.SendEvent(this); });
      }
      else
      {
        Released.SendEvent(this);
      }
    }

    private void OnConnectionStateChanged(SocketConnectionState state)
    {
      // Any state other than Open drops activation, so after a reconnect Activate must be called
      // again.
      if (state != SocketConnectionState.Open)
      {
        activationState = LiveOddsProviderActivationState.Inactive;
      }
      ConnectionStateChanged.SendEvent(state);
    }

    private void OnConnectionMessage(string message)
    {
      if (onValidate != null)
      {
        string errorMessage = onValidate(message);
        if (!string.IsNullOrEmpty(errorMessage))
        {
          Debug.LogWarningFormat("LiveOddsConnection received error: '{0}'", errorMessage);
          OnConnectionError(errorMessage);
          return;
        }
      }

      if (serializer == null)
      {
        // Created on the first message and reused for every later one.
        serializer = new JsonStreamDataSerializer();
      }

      MemoryStream memoryStream = new MemoryStream();
      // The string is written to a stream as UTF-16 and read back with the same encoding because
      // the serializer reads from a StreamReader. The position must be reset to 0, since after the
      // write it sits at the end and the reader would see nothing.
      StreamWriter streamWriter = new StreamWriter(memoryStream, Encoding.Unicode);

      streamWriter.Write(message);
      streamWriter.Flush();
      StreamReader streamReader = new StreamReader(memoryStream, Encoding.Unicode);
      if (streamReader.BaseStream != null)
      {
        streamReader.BaseStream.Position = 0L;
      }
      bool ok = serializer.BeginReading(streamReader);

      // Odds messages update the data in any activation state. Any other message counts as the
      // activation reply only while Activating and is otherwise ignored.
      if (ok && serializer.ContainsKey("oddsHistory"))
      {
        ok = ok && ((IReadDataSerializer)serializer).Load(liveOddsData, "oddsHistory");
        if (!ok)
        {
          Debug.LogWarningFormat("LiveOddsConnection failed to deserialize response for: '{0}'", message.NormalizeMessage());
        }
      }
      else if (activationState == LiveOddsProviderActivationState.Activating)
      {
        activationState = LiveOddsProviderActivationState.Active;
        Debug.Log("LiveOddsConnection activated");

        // Callbacks run from a copy after the lists are cleared, so a callback that starts a new
        // activation can queue fresh callbacks without disturbing this loop.
        var successActions = new List<Action>(onActivateSuccess);

        onActivateError.Clear();
        onActivateSuccess.Clear();
        foreach (var onSuccess in successActions)
        {
          onSuccess.SendEvent();
        }
        successActions.Clear();

        Activated.SendEvent();
      }

      serializer.EndReading();
      streamReader.Close();
      memoryStream.Close();
    }

    private void OnConnectionError(string error)
    {
      // Fails the pending activation: only the error callbacks run, with the error text, and the
      // success callbacks are dropped.
      activationState = LiveOddsProviderActivationState.Inactive;

      var successActions = new List<Action<string>>(onActivateError);

      onActivateError.Clear();
      onActivateSuccess.Clear();

      foreach (var onSuccess in successActions)
      {
        onSuccess.SendEvent(error);
      }
      successActions.Clear();
    }

    [Serializable]
    private class ActivateDTO
    {
      public string token;
      public SportEventKeyDTO eventID;

      public ActivateDTO(string token, ISportEventKey eventKey)
      {
        this.token = token;
        eventID = new SportEventKeyDTO(eventKey);
      }
    }
  }
}
