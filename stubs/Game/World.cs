// Stand-in for the game's own world classes (not the game), in the global namespace as the game
// has them: its managers, the main menu, NPCs, creeps and the camera. Managers set _current when
// they wake. Methods that the plug-in patches are never inlined.
using System.Runtime.CompilerServices;
using Mirror;
using TMPro;
using UnityEngine;

public class AtlyssNetworkManager : NetworkManager
{
    public static AtlyssNetworkManager _current;

    public void Awake() => _current = this;
}

public class SettingsProfile
{
    public int _textureFilterSetting;
}

public class SettingsManager : MonoBehaviour
{
    public static SettingsManager _current;
    public SettingsProfile _settingsProfile = new();

    public void Awake() => _current = this;

    /// <summary>The settings menu draws nothing until it is opened.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnGUI()
    {
    }
}

public class CharacterFile
{
    public PlayerAppearance_Profile _appearanceProfile;
}

public class ProfileDataManager : MonoBehaviour
{
    public static ProfileDataManager _current;
    public CharacterFile _characterFile;

    public void Awake() => _current = this;
}

public class CharacterCreationManager : MonoBehaviour
{
    public ScriptablePlayerRace[] _scriptablePlayerRaces;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
    }
}

public class MainMenuManager : MonoBehaviour
{
    public TMP_Text _versionDisplayText;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start() => _versionDisplayText.text = Application.version;
}

public class NetNPC : NetworkBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start()
    {
    }
}

public struct TextureChangeAnimStruct
{
    public Texture _texture;
}

public class TextureChangeAnimEvent : MonoBehaviour
{
    public TextureChangeAnimStruct[] _textureStructs;
}

public class CreepBehavior : NetworkBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
    }
}

public class CameraFunction : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
    }
}

/// <summary>
/// Keeps the camera where it is; the plug-in's zoom moves it along dollyDir. There are no colliders
/// in the stand-in's world, so no ground is ever detected.
/// </summary>
public class CameraCollision : MonoBehaviour
{
    public static CameraCollision _current;
    public RaycastHit hit;
    public float step = 1;
    public Vector3 dollyDir;

    public void Awake() => _current = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LateUpdate()
    {
    }

    public bool Handle_DetectGroundLayer() => false;
}
