/*
 * Base Unity view that stores its view manager, then calls an overridable setup hook.
 */
using UnityEngine;

public abstract class AbstractView : MonoBehaviour, View {
    protected ViewManager vM;
    public abstract void Log(string log);
    public abstract void Log(string log, int logType);

    public void Initialize(ViewManager vM_) {
        vM = vM_;
        // Runs after vM is assigned, so overrides can use it.
        IsInitialized();
    }

    public virtual void IsInitialized() {
    }
}
