// Plain stand-in for the Unity engine API (which cannot run here): namespaces the code imports but takes nothing from.
namespace UnityEngine.Animations { internal static class NamespaceMarker { } }
namespace UnityEngine.EventSystems { internal static class NamespaceMarker { } }
namespace UnityEngine.Playables { internal static class NamespaceMarker { } }
namespace UnityEngine.Profiling { internal static class NamespaceMarker { } }
namespace UnityEngine.SceneManagement { internal static class NamespaceMarker { } }
namespace UnityEngine.Serialization { internal static class NamespaceMarker { } }
namespace UnityEngine.InputSystem.DualShock { internal static class NamespaceMarker { } }
namespace UnityEngine.InputSystem.Switch { internal static class NamespaceMarker { } }
namespace UnityEngine.InputSystem.XInput { internal static class NamespaceMarker { } }
