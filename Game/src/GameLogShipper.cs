using System;
using System.IO;
using System.Net;
using Ionic.Zip;
using UnityEngine;

// Packages the game's files (settings, initial map, the executed play
// steps) up into a log named <game>.<player>.zip inside the game's logs
// folder, and - if an upload url is given - uploads it there too.
public static class GameLogShipper
{
	// a WebClient whose requests give up after the given timeout
	private class TimeoutWebClient : WebClient
	{
		private readonly int timeoutMs;

		public TimeoutWebClient(int timeoutMs)
		{
			this.timeoutMs = timeoutMs;
		}

		protected override WebRequest GetWebRequest(Uri address)
		{
			var webRequest = base.GetWebRequest(address);
			webRequest.Timeout = this.timeoutMs;
			return webRequest;
		}
	}

	public static void Ship(GameSettings gameSettings, string playerName, HexCellDataList map, DebugActions frameActions, string uploadUrl)
	{
		// Nothing is written at all unless the game asked for its logs to be captured.
		if (gameSettings == null || !gameSettings.captureGameLogs)
		{
			return;
		}
		if (Application.isEditor && Application.isBatchMode)
		{
			// a headless editor run must not dump games or upload
			// anything anywhere
			Debug.Log("not shipping game logs from a batch mode editor");
			return;
		}

		var gameName = gameSettings.gameName;
		// Example: game "g1", player "ann" zips the g1 folder into g1/g1.ann.zip inside that same
		// folder.
		var gameDir = DirectoryConstants.GAMES_LOG_PATH + Path.DirectorySeparatorChar + gameName;
		var zipName = gameDir + Path.DirectorySeparatorChar + gameName + "." + playerName + ".zip";
		var playerLog = Application.consoleLogPath;

		Directory.CreateDirectory(gameDir);
		gameSettings.Save(gameDir + Path.DirectorySeparatorChar + "gameSettings.xml");
		if (map != null)
		{
			map.Save(gameDir + Path.DirectorySeparatorChar + "map.xml");
		}
		if (frameActions != null)
		{
			frameActions.Save(gameDir + Path.DirectorySeparatorChar + "frame-actions.log");
		}
		// The player's console log is optional; failing to copy it is logged and never stops the
		// zip.
		if (!string.IsNullOrEmpty(playerLog) && File.Exists(playerLog))
		{
			try
			{
				File.Copy(playerLog, gameDir + Path.DirectorySeparatorChar + "Player.log", true);
			}
			catch (Exception logError)
			{
				Debug.Log("could not add " + playerLog + " to the game logs: " + logError.Message);
			}
		}
		using (var zip = new ZipFile())
		{
			// The whole folder is zipped with its files at the archive root, without the zips left
			// there by earlier calls.
			zip.AddSelectedFiles("name != *.zip", gameDir, "", true);
			zip.Save(zipName);
		}

		// The upload runs inline and blocks the caller for up to 15 seconds; its failures are only
		// logged.
		Upload(zipName, uploadUrl);
	}

	private static void Upload(string zipName, string url)
	{
		if (string.IsNullOrEmpty(url))
		{
			return;
		}
		try
		{
			// 15000 ms is the per-request timeout.
			using (var client = new TimeoutWebClient(15000))
			{
				client.UploadFile(url, zipName);
			}
			Debug.Log("uploaded game logs " + zipName + " to " + url);
		}
		catch (Exception error)
		{
			Debug.Log("game log upload to " + url + " failed: " + error.Message);
		}
	}
}
