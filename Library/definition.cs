namespace Library {
  public enum AppUpdateErrFix {
    Ignore   = 0,
    Unregister = 1,
    // The same fix under the caller's name: drop the activation record and start again.
    Replace = Unregister
  }

  /// <summary>
  /// Ignore is 0, so a default-initialized value skips the update.
  /// </summary>
  public enum UpdateAction {
    Disable = -1,
    Ignore  = 0,
    Invoke  = 1,
    // The same action under the caller's name: ask for the update.
    Update  = Invoke
  };

}
