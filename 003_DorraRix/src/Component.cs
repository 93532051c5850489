/*
 * Abstract base for each hub-connected device: it receives main-process callbacks, acts as a
 * request sender, and must be disposable. ComponentUtil.Register sets id, and commandProcessor
 * groups components so that listeners can be attached per processor.
 */
using System;
using Crestron.SimplSharp;

namespace DorraRix
{
  /// <summary>
  /// Component base class.
  /// </summary>
  public abstract class Component : IMainProcessListener, IMainProcess, IDisposable
  {
    public int id { get; set; }
    public string address { get; set; }
    public ushort commandProcessor { get; set; }

    public abstract void RegisterComponentListener(IComponentListener requester);
    public abstract void Reset();
    public abstract void GetInitialized();
    public abstract bool IsCommunicating();
    public abstract bool IsInitializing();
    public abstract bool IsInitialized();

    public abstract void SendHeartbeat();
    public abstract void Poll();
    public abstract void ProcessResponse(Request request, Response response);
    public abstract void FailedResponse();
    public abstract void Dispose();
  }
}
