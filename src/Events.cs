namespace quaritor.Neptune;

public interface IEvent
{
    object EventId { get; set; }
}

/// <summary>
/// Hands each event to its listeners: those that listen to every event, and those that listen to
/// one subject type. Invoke(value) reaches only the first kind, Invoke(subjectType, value) both.
/// </summary>
public class EventSubjectController<T>
{
    private readonly List<(Type? SubjectType, Action<T> Listener)> _listeners = new();

    public void Subscribe(Action<T> listener) => _listeners.Add((null, listener));

    public void Subscribe(Type subjectType, Action<T> listener) => _listeners.Add((subjectType, listener));

    public void Invoke(T value) => Invoke(null!, value);

    public void Invoke(Type subjectType, T value)
    {
        foreach (var (listenerSubjectType, listener) in _listeners)
        {
            if (listenerSubjectType == null || listenerSubjectType == subjectType)
            {
                listener(value);
            }
        }
    }
}
