using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class TestForFun : MonoBehaviour
{
    private GameObject _createdGO;

    private void Start()
    {
        // Only ParseIntTest runs from Start.
        this.ParseIntTest();
    }

    private void FloatRangeTest()
    {
        // Checks that 1e18 survives a round trip through ToString and Utils.GetFloat.
        float value = 1E+18f;
        Debug.Log(string.Format("Float: {0}", value));
        string text = value.ToString();
        Debug.Log("Float as string: " + text);
        float @float = Utils.GetFloat(text);
        Debug.Log(string.Format("Float from string: {0}", @float));
    }

    private void CompareGettingStaticVsLocalVariable()
    {
        // Both loops are empty, so the two times measure only loop and call cost.
        float realtimeSinceStartup = Time.realtimeSinceStartup;
        this.GetStaticVariable();
        realtimeSinceStartup = Time.realtimeSinceStartup - realtimeSinceStartup;
        Debug.Log("Static Time: " + realtimeSinceStartup * 1000f + " ms");
        realtimeSinceStartup = Time.realtimeSinceStartup;
        this.GetVariable();
        realtimeSinceStartup = Time.realtimeSinceStartup - realtimeSinceStartup;
        Debug.Log("Normal Time: " + realtimeSinceStartup * 1000f + " ms");
    }

    private void GetStaticVariable()
    {
        for (int i = 0; i < 1000000; i++)
        {
        }
    }

    private void GetVariable()
    {
        int num = 7;
        for (int i = 0; i < 1000000; i++)
        {
        }
    }

    private void ReadTextFromFile()
    {
        List<string> list = new List<string>();
        // Null entries count too, so the log shows 100.
        for (int i = 0; i < 100; i++)
        {
            list.Add(null);
        }
        Debug.Log("count string list: " + list.Count);
        new FileStream("C:/Users/ExampleUser/AppData/LocalLow/ExampleStudio/FarmersLife/Player.log", FileMode.Open);
        string text = File.ReadAllText("C:/Users/ExampleUser/AppData/LocalLow/ExampleStudio/FarmersLife/Player.log");
        Debug.Log("Text from file: " + text);
    }

    private void OrdinaryFunction()
    {
        foreach (Transform transform in base.transform)
        {
            transform.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Same end state as OrdinaryFunction. It only skips SetActive on children that are already
    /// active.
    /// </summary>
    private void FunctionWithBool()
    {
        foreach (Transform transform in base.transform)
        {
            if (!transform.gameObject.activeSelf)
            {
                transform.gameObject.SetActive(true);
            }
        }
    }

    private void ParseIntTest()
    {
        // int.Parse accepts leading zeros, so "001" gives 1.
        int num = int.Parse("001");
        Debug.Log(string.Format("Number: {0}", num));
    }
}
