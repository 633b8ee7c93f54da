public enum WW2TMode {
  None,
  MapEditor,
  ScenarioEditor,
  ScenarioPlayer,
  Scenario
}
