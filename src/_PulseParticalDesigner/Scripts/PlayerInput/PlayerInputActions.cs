using UnityEngine.InputSystem;

/// <summary>
/// The designer's input actions, as the Input System generates them for its asset: a mouse map and a
/// keyboard map, each action bound to one control.
/// </summary>
public class PlayerInputActions
{
    private readonly InputActionMap m_MouseControls;
    private readonly InputAction m_MouseControls_MouseScrollY;
    private readonly InputAction m_MouseControls_MouseAxisX;
    private readonly InputAction m_MouseControls_MouseLeftClick;
    private readonly InputAction m_MouseControls_MouseLeftHold;

    private readonly InputActionMap m_KeyboardControls;
    private readonly InputAction m_KeyboardControls_wClick;
    private readonly InputAction m_KeyboardControls_aClick;
    private readonly InputAction m_KeyboardControls_sClick;
    private readonly InputAction m_KeyboardControls_dClick;
    private readonly InputAction m_KeyboardControls_wHold;
    private readonly InputAction m_KeyboardControls_aHold;
    private readonly InputAction m_KeyboardControls_sHold;
    private readonly InputAction m_KeyboardControls_dHold;
    private readonly InputAction m_KeyboardControls_upClick;
    private readonly InputAction m_KeyboardControls_downClick;

    public PlayerInputActions()
    {
        m_MouseControls = new InputActionMap("MouseControls");
        m_MouseControls_MouseScrollY = m_MouseControls.AddAction("MouseScrollY", InputActionType.Value, "<Mouse>/scroll/y");
        m_MouseControls_MouseAxisX = m_MouseControls.AddAction("MouseAxisX", InputActionType.Value, "<Mouse>/position/x");
        m_MouseControls_MouseLeftClick = m_MouseControls.AddAction("MouseLeftClick", InputActionType.Button, "<Mouse>/leftButton", "press");
        m_MouseControls_MouseLeftHold = m_MouseControls.AddAction("MouseLeftHold", InputActionType.Button, "<Mouse>/leftButton", "hold");

        m_KeyboardControls = new InputActionMap("KeyboardControls");
        m_KeyboardControls_wClick = m_KeyboardControls.AddAction("wClick", InputActionType.Button, "<Keyboard>/w", "press");
        m_KeyboardControls_aClick = m_KeyboardControls.AddAction("aClick", InputActionType.Button, "<Keyboard>/a", "press");
        m_KeyboardControls_sClick = m_KeyboardControls.AddAction("sClick", InputActionType.Button, "<Keyboard>/s", "press");
        m_KeyboardControls_dClick = m_KeyboardControls.AddAction("dClick", InputActionType.Button, "<Keyboard>/d", "press");
        m_KeyboardControls_wHold = m_KeyboardControls.AddAction("wHold", InputActionType.Button, "<Keyboard>/w", "hold");
        m_KeyboardControls_aHold = m_KeyboardControls.AddAction("aHold", InputActionType.Button, "<Keyboard>/a", "hold");
        m_KeyboardControls_sHold = m_KeyboardControls.AddAction("sHold", InputActionType.Button, "<Keyboard>/s", "hold");
        m_KeyboardControls_dHold = m_KeyboardControls.AddAction("dHold", InputActionType.Button, "<Keyboard>/d", "hold");
        m_KeyboardControls_upClick = m_KeyboardControls.AddAction("upClick", InputActionType.Button, "<Keyboard>/upArrow", "press");
        m_KeyboardControls_downClick = m_KeyboardControls.AddAction("downClick", InputActionType.Button, "<Keyboard>/downArrow", "press");
    }

    public void Enable()
    {
        m_MouseControls.Enable();
        m_KeyboardControls.Enable();
    }

    public void Disable()
    {
        m_MouseControls.Disable();
        m_KeyboardControls.Disable();
    }

    public MouseControlsActions MouseControls => new MouseControlsActions(this);

    public struct MouseControlsActions
    {
        private readonly PlayerInputActions m_Wrapper;
        public MouseControlsActions(PlayerInputActions wrapper) { m_Wrapper = wrapper; }
        public InputAction MouseScrollY => m_Wrapper.m_MouseControls_MouseScrollY;
        public InputAction MouseAxisX => m_Wrapper.m_MouseControls_MouseAxisX;
        public InputAction MouseLeftClick => m_Wrapper.m_MouseControls_MouseLeftClick;
        public InputAction MouseLeftHold => m_Wrapper.m_MouseControls_MouseLeftHold;
    }

    public KeyboardControlsActions KeyboardControls => new KeyboardControlsActions(this);

    public struct KeyboardControlsActions
    {
        private readonly PlayerInputActions m_Wrapper;
        public KeyboardControlsActions(PlayerInputActions wrapper) { m_Wrapper = wrapper; }
        public InputAction wClick => m_Wrapper.m_KeyboardControls_wClick;
        public InputAction aClick => m_Wrapper.m_KeyboardControls_aClick;
        public InputAction sClick => m_Wrapper.m_KeyboardControls_sClick;
        public InputAction dClick => m_Wrapper.m_KeyboardControls_dClick;
        public InputAction wHold => m_Wrapper.m_KeyboardControls_wHold;
        public InputAction aHold => m_Wrapper.m_KeyboardControls_aHold;
        public InputAction sHold => m_Wrapper.m_KeyboardControls_sHold;
        public InputAction dHold => m_Wrapper.m_KeyboardControls_dHold;
        public InputAction upClick => m_Wrapper.m_KeyboardControls_upClick;
        public InputAction downClick => m_Wrapper.m_KeyboardControls_downClick;
    }
}
