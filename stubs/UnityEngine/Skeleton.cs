namespace UnityEngine {
}
namespace UnityEngine.UI {
}
namespace UnityEngine.EventSystems {
}
namespace UnityEngine.SceneManagement {
}
namespace UnityEngine.Events {
}
namespace UnityEngine.Networking {
}
namespace UnityEngine.SocialPlatforms {
}
namespace UnityEngine.SocialPlatforms.GameCenter {
}
namespace UnityEngine.Rendering {
}
namespace UnityEngine.UI.Extensions {
}