// Stand-in for the game's own player classes (not the game), in the global namespace as the game
// has them: the player, its visual and race model, the race assets, the appearance profile and
// struct, dynamic bones and the chat. Fields hold what the host sets; methods do the plain thing
// that the plug-in relies on. Methods that the plug-in patches are never inlined, so the patch
// runs however they are called.
using System.Runtime.CompilerServices;
using Mirror;
using TMPro;
using UnityEngine;

public enum PlayerAction
{
    IDLE
}

public class Player : NetworkBehaviour
{
    public static Player _mainPlayer;
    public PlayerVisual _pVisual;
    public string _nickname;
    public bool _inUI, _inChat, _bufferingStatus;
    public PlayerAction _currentPlayerAction;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake() => _pVisual = GetComponent<PlayerVisual>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnStartAuthority() => _mainPlayer = this;
}

public struct PlayerAppearanceStruct
{
    public float _heightWeight, _widthWeight, _torsoWeight, _boobWeight, _armWeight, _bellyWeight, _bottomWeight, _muzzleWeight, _voicePitch;
}

public class PlayerAppearance_Profile
{
    public float _heightWeight, _widthWeight, _torsoWeight, _boobWeight, _armWeight, _bellyWeight, _bottomWeight, _muzzleWeight, _voicePitch;
}

public class PlayerVisual : NetworkBehaviour
{
    public PlayerAppearanceStruct _playerAppearanceStruct;

    /// <summary>The synced property over the field, as Mirror's weaver writes it.</summary>
    public PlayerAppearanceStruct Network_playerAppearanceStruct
    {
        get => _playerAppearanceStruct;
        set => _playerAppearanceStruct = value;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start()
    {
    }

    /// <summary>Runs on the server, which sets the synced struct.</summary>
    public void Cmd_SendNew_PlayerAppearanceStruct(PlayerAppearanceStruct _struct) => Network_playerAppearanceStruct = _struct;

    public void Apply_NetworkedCharacterDisplay()
    {
        var model = GetComponentInChildren<PlayerRaceModel>();
        if (!model)
            return;
        var s = _playerAppearanceStruct;
        (model._heightWeight, model._widthWeight, model._torsoWeight, model._boobWeight) = (s._heightWeight, s._widthWeight, s._torsoWeight, s._boobWeight);
        (model._armWeight, model._bellyWeight, model._bottomWeight, model._muzzleWeight) = (s._armWeight, s._bellyWeight, s._bottomWeight, s._muzzleWeight);
        model.Apply_CharacterDisplay();
    }

    public void Update() => RenderPlayerModel();

    /// <summary>Hides the model while the camera is within two units of it.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RenderPlayerModel() =>
        Emit_RenderDisplay(CameraCollision._current == null || CameraCollision._current.transform.localPosition.magnitude >= 2);

    public void Emit_RenderDisplay(bool _render)
    {
        foreach (var renderer in GetComponentsInChildren<Renderer>())
            renderer.enabled = _render;
    }
}

public class PlayerRaceModel : MonoBehaviour
{
    public Animator _raceAnimator;
    public ScriptablePlayerRace _scriptablePlayerRace;
    public float _heightWeight, _widthWeight, _torsoWeight, _boobWeight, _armWeight, _bellyWeight, _bottomWeight, _headWidth, _muzzleWeight;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake() => _raceAnimator = GetComponent<Animator>();

    /// <summary>The weights shape the mesh in the game; the stand-in has no mesh to shape.</summary>
    public void Apply_CharacterDisplay()
    {
    }
}

public class CharacterParamsGroup
{
    public Vector2 _heightRange, _widthRange, _torsoRange, _boobRange, _armRange, _bellyRange, _bottomRange, _headWidthRange, _headModRange, _pitchRange;
}

public class SkinTextureGroup
{
    public Texture _headTexture, _bodyTexture, _legTexture, _tailTexture, _earTexture, _hairTexture;
}

public class MouthTextureGroup
{
    public Texture _open, _closed;
}

public class EyeTextureGroup
{
    public Texture _center, _pissed, _hurt, _left, _right, _up, _down, _closed;
}

public class ScriptablePlayerRace
{
    public string _raceName;
    public CharacterParamsGroup _raceDisplayParams;
    public SkinTextureGroup[] _skinTextureGroups;
    public MouthTextureGroup[] _mouthTextures;
    public EyeTextureGroup[] _eyeTextures;

    /// <summary>Clamps a profile's weights to this race's ranges.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public PlayerAppearance_Profile Init_ParamsCheck(PlayerAppearance_Profile _aP)
    {
        var r = _raceDisplayParams;
        _aP._heightWeight = Mathf.Clamp(_aP._heightWeight, r._heightRange.x, r._heightRange.y);
        _aP._widthWeight = Mathf.Clamp(_aP._widthWeight, r._widthRange.x, r._widthRange.y);
        _aP._torsoWeight = Mathf.Clamp(_aP._torsoWeight, r._torsoRange.x, r._torsoRange.y);
        _aP._boobWeight = Mathf.Clamp(_aP._boobWeight, r._boobRange.x, r._boobRange.y);
        _aP._armWeight = Mathf.Clamp(_aP._armWeight, r._armRange.x, r._armRange.y);
        _aP._bellyWeight = Mathf.Clamp(_aP._bellyWeight, r._bellyRange.x, r._bellyRange.y);
        _aP._bottomWeight = Mathf.Clamp(_aP._bottomWeight, r._bottomRange.x, r._bottomRange.y);
        _aP._muzzleWeight = Mathf.Clamp(_aP._muzzleWeight, r._headModRange.x, r._headModRange.y);
        _aP._voicePitch = Mathf.Clamp(_aP._voicePitch, r._pitchRange.x, r._pitchRange.y);
        return _aP;
    }
}

public class DynamicBone : MonoBehaviour
{
    public float m_Damping = 0.1f, m_Elasticity = 0.1f, m_Stiffness = 0.1f, m_Inert;

    /// <summary>Recomputes the bone's particles in the game; the stand-in has none.</summary>
    public void UpdateParameters()
    {
    }
}

public class EmoteCommand
{
    public string _emoteChatCommand;
}

public class ScriptableEmoteList
{
    public EmoteCommand[] _emoteCommandList;
}

/// <summary>
/// With the network active, a command goes to the stand-in server, which relays it as the RPC to
/// the sender's chat; the RPC shows the message with New_ChatMessage, which prints the chat line.
/// </summary>
public class ChatBehaviour : NetworkBehaviour
{
    public enum ChatChannel
    {
        GLOBAL
    }

    public Player _player;
    public TMP_Text _chatText;
    public TMP_InputField _chatInput;
    public string _lastMessage;
    public ChatChannel _setChatChannel;
    public ScriptableEmoteList _scriptableEmoteList;

    public void Awake() => _player = GetComponent<Player>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnStartAuthority()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Send_ChatMessage(string _message)
    {
        _lastMessage = _message;
        _chatInput.text = "";
        Cmd_SendChatMessage(_message, _setChatChannel);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Cmd_SendChatMessage(string _message, ChatChannel _chatChannel)
    {
        if (AtlyssNetworkManager._current.isNetworkActive)
            UserCode_Rpc_RecieveChatMessage__String__Boolean__ChatChannel(_message, false, _chatChannel);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UserCode_Rpc_RecieveChatMessage__String__Boolean__ChatChannel(string message, bool _isEmoteMessage, ChatChannel _chatChannel) =>
        New_ChatMessage(_isEmoteMessage ? message : $"{_player._nickname}: {message}");

    public void New_ChatMessage(string _message)
    {
        _chatText.text += _message + "\n";
        System.Console.WriteLine("[Chat] " + _message);
    }
}
