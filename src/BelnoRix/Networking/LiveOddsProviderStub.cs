/*
 * Imitates the live odds provider without a network: its state changes happen in callbacks
 * deferred through EventSender, and its odds come from a JSON template given to the constructor.
 * Open goes from Closed to Opening and later to Open. Activate looks up the event's race and fills
 * the template's placeholders with competitor ids. It later marks itself Active and runs the
 * queued success callbacks, and later still loads the filled template into LiveOddsData. Release
 * goes through Closing to Closed before raising Released.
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
  using UnityLibrary.Tables;

  public class LiveOddsProviderStub : IControlledLiveOddsProvider, ILiveOddsProvider
  {
    private IControlledDataSerializer serializer;

    [Inject]
    public IHPTablesManager Tables { get; set; }

    private LiveOddsProviderActivationState activationState;
    private SocketConnectionState connectionState;
    private LiveOddsData liveOddsData = new LiveOddsData();
    private List<Action> onActivateSuccess = new List<Action>();
    /// <summary>
    /// JSON template with {ID_1}, {ID_2}, ... placeholders and an 'oddsHistory' section.
    /// </summary>
    private string data;
    private bool isReleased;

    public event Action<SocketConnectionState> ConnectionStateChanged;
    public event Action<IControlledLiveOddsProvider> Released;
    public event Action Activated;

    public LiveOddsProviderStub(string data)
    {
      this.data = data;
    }

    public SocketConnectionState ConnectionState
    {
      get { return connectionState; }
    }

    ILiveOddsData ILiveOddsProvider.Data
    {
      get { return liveOddsData; }
    }

    LiveOddsProviderActivationState ILiveOddsProvider.ActivationState
    {
      get { return activationState; }
    }

    ~LiveOddsProviderStub()
    {
      Release();
    }

    /// <summary>
    /// The stub sends no token, so this does nothing.
    /// </summary>
    public void SetToken(string token)
    {
    }

    public bool Open(Action onSuccess, Action<string> onError)
    {
      // Only a closed stub can be opened; Open while opening or open reports an error.
      if (connectionState != SocketConnectionState.Closed)
      {
        string error = "LiveOddsProviderStub can not be open because it should be closed";
        Debug.LogWarning(error);
        onError.SendEvent(error);
        return false;
      }

      connectionState = SocketConnectionState.Opening;
      ConnectionStateChanged.SendEvent(connectionState);

      EventSender.SendMainThreadEvent(1f,
      () =>
      {
        connectionState = SocketConnectionState.Open;
        ConnectionStateChanged.SendEvent(connectionState);
        onSuccess.SendEvent();
      });

      return true;
    }

    public bool Activate(ISportEventKey eventKey, Action onSuccess, Action<string> onError)
    {
      if (activationState == LiveOddsProviderActivationState.Active || activationState == LiveOddsProviderActivationState.Activating)
      {
        string error = "LiveOddsProviderStub can not be activated because it is already activated";
        Debug.LogWarning(error);
        onError.SendEvent(error);
        return false;
      }

      if (connectionState != SocketConnectionState.Open)
      {
        string error = "LiveOddsProviderStub can not be activated because it is not open";
        Debug.LogWarning(error);
        onError.SendEvent(error);
        return false;
      }

      // Competitors come from the shared TablesManager instance, looked up by the event key.
      TablesManager tablesManager = TablesManager.Instance;
      IRaceInfo raceInfo = tablesManager.GetRecord<IRaceInfo>(eventKey);
      if (raceInfo == null)
      {
        string error = string.Format("LiveOddsProviderStub can not be activated because failed to get race info for '{0}'", eventKey);
        Debug.LogWarning(error);
        onError.SendEvent(error);
        return false;
      }

      string json1 = data;
      // Replaces placeholders from {ID_1} upward and stops at the first number missing from the
      // template. With two placeholders and a race of one competitor whose ItemId is 42, {ID_1}
      // becomes 42 and {ID_2} becomes -1. UpdateCompetitorOdds rejects -1, so that load is
      // reported as failed.
      for (int i = 0; json1.Contains(string.Format("{{ID_{0}}}", i + 1)); i++)
      {
        json1 = json1.Replace(string.Format("{{ID_{0}}}", i + 1), (raceInfo.CompetitorKeys.Count() > i ? raceInfo.CompetitorKeys.ElementAt(i).ItemId : -1).ToString());
      }

      Debug.LogFormat("LiveOddsProviderStub activation: '{0}'", json1.NormalizeMessage());

      // onError serves only the immediate checks above; it is not kept for later.
      if (onSuccess != null && !onActivateSuccess.Contains(onSuccess))
      {
        onActivateSuccess.Add(onSuccess);
      }

      activationState = LiveOddsProviderActivationState.Activating;
      EventSender.SendMainThreadEvent(1f,
      () =>
      {
        // Runs in the first deferred step. Odds are loaded by a second deferral nested inside, so
        // Activated and the success callbacks fire before any CompetitorsChanged.
        activationState = LiveOddsProviderActivationState.Active;
        Debug.Log("LiveOddsProviderStub activated");

        var successActions = new List<Action>(onActivateSuccess);

        onActivateSuccess.Clear();
        foreach (var onSuccess1 in successActions)
        {
          onSuccess1.SendEvent();
        }
        successActions.Clear();

        Activated.SendEvent();

        EventSender.SendMainThreadEvent(1f,
        () =>
        {
          if (serializer == null)
          {
            serializer = new JsonStreamDataSerializer();
          }

          MemoryStream memoryStream = new MemoryStream();
          StreamWriter streamWriter = new StreamWriter(memoryStream, Encoding.Unicode);

          streamWriter.Write(json1);
          streamWriter.Flush();
          StreamReader streamReader = new StreamReader(memoryStream, Encoding.Unicode);
          if (streamReader.BaseStream != null)
          {
            streamReader.BaseStream.Position = 0L;
          }
          bool ok = serializer.BeginReading(streamReader);

          // Without the real provider's ContainsKey check, the template must hold 'oddsHistory';
          // otherwise the load fails and only a warning is logged.
          ok = ok && ((IReadDataSerializer)serializer).Load(liveOddsData, "oddsHistory");
          if (!ok)
          {
            Debug.LogWarningFormat("LiveOddsConnection failed to deserialize response for: '{0}'", json1.NormalizeMessage());
          }

          serializer.EndReading();
          streamReader.Close();
          memoryStream.Close();
        });
      });

      return true;
    }

    public void Release()
    {
      if (isReleased)
      {
        return;
      }
      isReleased = true;

      // Activation is dropped at once, while the connection state reaches Closed only in the
      // deferred callback.
      activationState = LiveOddsProviderActivationState.Inactive;

      if (connectionState != SocketConnectionState.Closed)
      {
        connectionState = SocketConnectionState.Closing;
        ConnectionStateChanged.SendEvent(connectionState);

        EventSender.SendMainThreadEvent(.5f,
        () =>
        {
          connectionState = SocketConnectionState.Closed;
          ConnectionStateChanged.SendEvent(connectionState);

          Released.SendEvent(this);
        });
      }
      else
      {
        // The connection is already closed, so Released fires immediately.
        Released.SendEvent(this);
      }
    }
  }
}
