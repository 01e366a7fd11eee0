/*
 * Watches typed characters for a fixed seven-character sequence and toggles the Graphy RAM and FPS
 * modules between OFF and FULL each time it is completed. Each keystroke shifts into a
 * 20-character buffer, with the newest character at the end. CheckCombo scans the buffer and
 * clears it on a match, so the same input cannot fire twice.
 */
using Tayx.Graphy;
using UnityEngine;


public class GUIGraphy : GUIWindow
{

	private char[] _secretPassword = new char[7] { 'O', 'N', '_', 'I', 'N', 'F', 'O' };
	private char[] _currentInputBufor = new char[20];
	private int _reqCombo;
	private bool _on;

	[SerializeField]
	private GraphyManager _graph;


	[SerializeField]
	private bool _debugMode;

	[SerializeField]
	private string _debug;

	void Start()
    {
		_reqCombo = _secretPassword.Length;
		ResetCurrentInputBuffer();
    }


    void Update()
	{
		string inputString = Input.inputString;

		for (int i = 0; i < inputString.Length; i++)
		{
			char c = inputString[i];

			// Backspace and line breaks are dropped without shifting the buffer.
			if (c == '\b' || c == '\n' || c == '\r') continue;

			MoveCharsToLeft();
			_currentInputBufor[_currentInputBufor.Length - 1] = c;

			if(CheckCombo())
            {
				if(_on)
                {
					_graph.RamModuleState = GraphyManager.ModuleState.OFF;
					_graph.FpsModuleState = GraphyManager.ModuleState.OFF;
					_on = false;
				}
				else
				{
					_graph.RamModuleState = GraphyManager.ModuleState.FULL;
					_graph.FpsModuleState = GraphyManager.ModuleState.FULL;
					_on = true;
				}
				
            }
		}
		if(_debugMode)
		_debug = new string(_currentInputBufor);
	}

	void MoveCharsToLeft()
    {
		for (int i = 0; i < _currentInputBufor.Length - 1; i++)
		{
			_currentInputBufor[i] = _currentInputBufor[i+1];
		}
	}

	bool CheckCombo()
    {
		int charFound = 0;

        foreach (char c in _currentInputBufor)
        {
			if (c == _secretPassword[charFound])
				charFound++;
			else
				charFound = (c == _secretPassword[0]) ? 1 : 0; 

			if (charFound == _reqCombo)
			{
				ResetCurrentInputBuffer();
				return true;
			}
		}
		return false; 
	}

	void ResetCurrentInputBuffer()
    {
		for (int i = 0; i < _currentInputBufor.Length; i++)
		{
			// The buffer is filled with the character '0', not '\0'.
			_currentInputBufor[i] = '0';
		}
	}


}
