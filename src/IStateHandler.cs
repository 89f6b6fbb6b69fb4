// A component that shows a permanent object's visual state.
public interface IStateHandler
{
    void UpdateVisualState(int _stateIndex);
}
