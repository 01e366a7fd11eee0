/*
 * Each test starts a feedback server on a free loopback port, passes its address to the game in an
 * environment variable, opens the menu and writes a save. The test then fills in and submits the
 * bug reporter and checks what the server stored. Dispose clears the variable, the server, the
 * saves and the data folder, then asserts that the engine logged no exceptions.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using StandIn;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

// The title scene's bug reporter sends a report to the feedback server's replacement on this machine.
public class BugReportTests : IDisposable
{
	const string Main = "BugReporter/Canvas/Main/";
	const string Save = "1_5_2024_8_30_0.save";
	readonly string m_Data, m_Folder;
	readonly FeedbackServer m_Server;

	public BugReportTests()
	{
		Launch.FirstRun();
		m_Data = Environment.GetEnvironmentVariable(Application.DataFolderVariable);
		m_Folder = Path.Combine(m_Data, "FeedbackServer");
		// Binding port 0 lets the system pick a free loopback port; the listener is stopped so
		// that the feedback server can take that port.
		var free = new TcpListener(IPAddress.Loopback, 0);
		free.Start();
		string address = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
		free.Stop();
		m_Server = new FeedbackServer(address, m_Folder);
		Environment.SetEnvironmentVariable("GAME_STANDIN_SERVER", address);
		Launch.ToMenu();
		Launch.WriteSave(Save);
	}

	// The save goes too (the saves folder is fixed at its first use, maybe in another test's data folder), and this data folder.
	public void Dispose()
	{
		Environment.SetEnvironmentVariable("GAME_STANDIN_SERVER", null);
		m_Server.Dispose();
		SaveSystemGame.Clear();
		Directory.Delete(m_Data, true);
		Assert.Empty(Engine.Exceptions);
	}

	// The player opens the reporter, types, ticks the log and the save and submits; frames run until the answer shows.
	static BugReporter.Error Submit(string description)
	{
		BugReporter.Instance.Show(true);
		TitleScene.Find(Main + "Description").GetComponent<InputField>().text = description;
		TitleScene.Find(Main + "IncludeLog").GetComponent<Toggle>().isOn = true;
		TitleScene.Find(Main + "IncludeSavegame").GetComponent<Toggle>().isOn = true;
		BugReporter.Instance.OnSubmit();
		GameObject box = TitleScene.Find("BugReporter/Canvas/MessageBox");
		// Up to 1000 frames, each followed by a 10 ms sleep, wait for the message box; if it never
		// shows, whatever error is current is still returned.
		for (int i = 0; i < 1000 && !box.activeSelf; i++)
		{
			Engine.Frame();
			Thread.Sleep(10);
		}
		// The outcome is read from the reporter's private field, not from the box's text.
		return (BugReporter.Error)SceneData.Get(BugReporter.Instance, "m_iCurrentError");
	}

	[Fact]
	public void TheServerHoldsTheLogTheSaveAndAMessageWithTheirLinks()
	{
		Assert.Equal(BugReporter.Error.None, Submit("The cow walks through the fence"));

		string phps = Path.Combine(m_Folder, "PHPs");
		string[] files = Directory.GetFiles(phps, "*", SearchOption.AllDirectories);
		// The search covers all subfolders of PHPs and expects exactly two uploads: one log and
		// one save.
		Assert.Equal(2, files.Length);
		string log = files.Single(f => f.EndsWith(".log"));
		string save = files.Single(f => f.EndsWith(".save"));
		Assert.Contains("Uploading log contents", File.ReadAllText(log));
		Assert.Equal(File.ReadAllBytes(SaveSystemGame.Path + "/" + Save), File.ReadAllBytes(save));

		string message = File.ReadAllText(Directory.GetFiles(Path.Combine(m_Folder, "Messages")).Single());
		Assert.StartsWith("To: \nFrom: User feedback (Game)\n", message);
		Assert.Contains("The cow walks through the fence", message);
		// The link is the upload's path relative to PHPs with forward slashes, so a log at
		// PHPs/a/b.log gives .../PHPs/a/b.log.
		Assert.Contains("Log: https://feedback.example/PHPs/" + Path.GetRelativePath(phps, log).Replace('\\', '/') + "<br>", message);
		Assert.Contains("Savegame: https://feedback.example/PHPs/" + Path.GetRelativePath(phps, save).Replace('\\', '/') + "<br>", message);
	}

	[Fact]
	public void AnEmptyDescriptionSendsNothing()
	{
		Assert.Equal(BugReporter.Error.NoDescription, Submit(""));
		// The server's folder never being created shows that no request reached it.
		Assert.False(Directory.Exists(m_Folder));
	}
}
