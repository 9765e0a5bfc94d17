/// <summary>
/// Lazily created singleton holding one flag that marks input as consumed; once set, it stays set
/// until UnConsumeInput clears it.
/// </summary>
public class InputManager
{
	private static InputManager s_Instance = null;
	
	bool m_InputConsumed = false;
	
	private InputManager()
	{
	}
	
	static InputManager()
	{
	}
	
	public static InputManager Instance()
	{
		if( s_Instance == null )
		{
			s_Instance = new InputManager();
		}
		
		return s_Instance;
	}
	
	public void	ConsumeInput()
	{
		m_InputConsumed = true;
	}
	
	public void UnConsumeInput()
	{
		m_InputConsumed = false;
	}

	public bool	IsInputConsumed()
	{
		return m_InputConsumed;
	}
}
