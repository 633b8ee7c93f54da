public enum GameMode {
  None
}
