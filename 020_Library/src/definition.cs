namespace Library {
  public enum AppUpdateErrFix {
    Ignore   = 0,
    Unregister = 1
  }

  /// <summary>
  /// Ignore is 0, so a default-initialized value skips the update.
  /// </summary>
  public enum UpdateAction {
    Disable = -1,
    Ignore  = 0,
    Invoke  = 1
  };

}
