/*
 * Small experiments that log their results; Start runs only ParseIntTest. The others cover
 * float-to-string round trips, timing two empty loops, reading a log file and activating child
 * objects.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class TestForFun : MonoBehaviour
{
    private GameObject _createdGO;

    private void Start()
    {
        this.ParseIntTest();
    }

    private void FloatRangeTest()
    {
        float value = 1E+18f;
        Debug.Log(string.Format("Float: {0}", value));
        // Checks whether 1E+18 survives ToString followed by Utils.GetFloat.
        string floatText = value.ToString();
        Debug.Log("Float as string: " + floatText);
        float parsedFloat = Utils.GetFloat(floatText);
        Debug.Log(string.Format("Float from string: {0}", parsedFloat));
    }

    private void CompareGettingStaticVsLocalVariable()
    {
        // Both timed methods run the same empty million-step loop, so the two timings compare
        // identical loops.
        float time = Time.realtimeSinceStartup;
        this.GetStaticVariable();
        time = Time.realtimeSinceStartup - time;
        Debug.Log("Static Time: " + time * 1000f + " ms");
        time = Time.realtimeSinceStartup;
        this.GetVariable();
        time = Time.realtimeSinceStartup - time;
        Debug.Log("Normal Time: " + time * 1000f + " ms");
    }

    private void GetStaticVariable()
    {
        for (int i = 0; i < 1000000; i++)
        {
        }
    }

    private void GetVariable()
    {
        int localVariable = 7;
        for (int i = 0; i < 1000000; i++)
        {
        }
    }

    private void ReadTextFromFile()
    {
        List<string> stringList = new List<string>();
        // Adding 100 nulls makes Count 100, since List counts null entries.
        for (int i = 0; i < 100; i++)
        {
            stringList.Add(null);
        }
        Debug.Log("count string list: " + stringList.Count);
        new FileStream("C:/Users/ExampleUser/AppData/LocalLow/ExampleStudio/FarmersLife/Player.log", FileMode.Open);
        // Reads the whole file at a fixed absolute path into one string.
        string fileText = File.ReadAllText("C:/Users/ExampleUser/AppData/LocalLow/ExampleStudio/FarmersLife/Player.log");
        Debug.Log("Text from file: " + fileText);
    }

    private void OrdinaryFunction()
    {
        foreach (Transform child in base.transform)
        {
            child.gameObject.SetActive(true);
        }
    }

    private void FunctionWithBool()
    {
        foreach (Transform child in base.transform)
        {
            // Reaches the same end state as OrdinaryFunction but skips SetActive for children that
            // are already active.
            if (!child.gameObject.activeSelf)
            {
                child.gameObject.SetActive(true);
            }
        }
    }

    private void ParseIntTest()
    {
        // Leading zeros are accepted, so this logs 1.
        int parsedNumber = int.Parse("001");
        Debug.Log(string.Format("Number: {0}", parsedNumber));
    }
}
