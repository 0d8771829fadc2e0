// Stands in for Unity's UI, UnityEvent and EventSystem modules.
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.UI
{
public class Graphic : Behaviour { public Color color = Color.white; }
public class Text : Graphic { public string text = ""; }
public class Image : Graphic { public Sprite sprite; }

public class Button : Behaviour
{
    public bool interactable = true;
    public UnityEvent onClick = new UnityEvent();
}

public class CanvasScaler : Behaviour { public float matchWidthOrHeight; }
}

namespace UnityEngine.Events
{
public delegate void UnityAction();

public class UnityEvent
{
    UnityAction m_a;
    public void AddListener(UnityAction a) { m_a += a; }
    public void Invoke() { if (m_a != null) m_a(); }
}
}

namespace UnityEngine.EventSystems
{
public class EventSystem : Behaviour
{
    public static EventSystem current => FindObjectsOfType<EventSystem>().LastOrDefault(e => e.enabled);
    public GameObject currentSelectedGameObject { get; set; }
}
}
