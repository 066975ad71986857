/*
 * Fetches a game's zipped logs over HTTPS from the host's log listing and turns them into readable
 * files under the local game event loader folder. DownloadAndFormat runs Init, which builds every
 * path from MasterSettings, then DownloadFiles and then ExtractAndProcess; the last two hand work
 * over through the lowercased game folder. Each downloaded zip is unpacked into a folder named
 * after its player part and deleted. That folder then gets indented, attribute-free copies of its
 * states and an activation-only event log. The work is skipped when the player folder already
 * exists, unless redownload is set.
 */
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml;
using Ionic.Zip;
using UnityEngine;
using System.Linq;

public class MasterLogFormatter
{
	public string gameName;
	public string playerName;
	public bool redownload;

	private string outputDirPath;
	private string hostLogLocation;
	private string outputGameDir;
	private string outputGameDirPlayer;

	public void DownloadAndFormat()
	{
		this.Init ();

		// With an empty player name the player path is the game folder itself, so any earlier run
		// for that game causes a skip.
		if (!this.redownload && Directory.Exists (outputGameDirPlayer))
		{
			return;
		}

		Directory.CreateDirectory (outputGameDir);

		this.DownloadFiles ();
		this.ExtractAndProcess ();
	}

	private void Init()
	{
		var settings = MasterSettings.instance.internalSettings;
		this.outputDirPath = Path.Combine(".", settings.gameEventLoaderDir);
		// Files are fetched from this location plus the listed name, so the configured
		// hostLogLocation has to end with a slash.
		this.hostLogLocation = "https://" + MasterSettings.instance.clientSettings.matchMakingClient.ip + settings.hostLogLocation;

		// The folders are named in lower case, as the zips' player folders are and as TestRunner
		// reads them.
		this.outputGameDir = outputDirPath + Path.DirectorySeparatorChar + gameName.ToLower();

		this.outputGameDirPlayer = this.outputGameDir + Path.DirectorySeparatorChar + (playerName ?? "").ToLower();
	}

	private void DownloadFiles()
	{
		Console.WriteLine ("downloading files...");

		var request = WebRequest.Create (hostLogLocation);		
		var response = request.GetResponse ();
		
		// Takes the link text of each anchor tag on the listing page, not its href, as the file
		// name.
		var regex = new Regex ("<a href=\".*\">(?<name>.*)</a>");
		
		using (var stream = new StreamReader (response.GetResponseStream ()))
		{
			string content = stream.ReadToEnd ();
			MatchCollection matches = regex.Matches (content);
			
			if (matches.Count == 0) 
			{
				Debug.Log ("parse failed.");
				return;
			}
			
			foreach (Match match in matches) 
			{
				if (match.Success)
				{
					string name = match.Groups ["name"].ToString ();
					if(playerName == null)
					{
						playerName = "";
					}
					// This is a substring filter that ignores case: with gameName "g1" and no
					// player name, every listed file containing "G1" is fetched.
					if(name.ToUpper().Contains(gameName.ToUpper()) 
					   && name.ToUpper().Contains(playerName.ToUpper()))
					{
						Debug.Log(name);
						var destination = this.LocalPathFor(name);
						if(destination == null)
						{
							Debug.Log("skipping " + name + ": it would be stored outside " + this.outputGameDir);
							continue;
						}
						using(var client = new WebClient())
						{
							client.DownloadFile(this.hostLogLocation + name, destination);
						}
					}
				}
			}
		}
	}

	// the local path a listed file is stored at, or null if it would lie
	// outside the game's output folder
	private string LocalPathFor(string name)
	{
		// The base gets exactly one trailing separator, so a sibling folder with the same prefix,
		// such as "game2" beside "game", fails the StartsWith test. GetFullPath resolves ".."
		// first, so "../x.zip" lands outside and yields null; an empty name resolves to the base
		// itself and is refused by the length test.
		var baseDir = Path.GetFullPath(this.outputGameDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
			+ Path.DirectorySeparatorChar;
		var target = Path.GetFullPath(Path.Combine(baseDir, name));
		if (!target.StartsWith(baseDir, StringComparison.Ordinal) || target.Length == baseDir.Length)
		{
			return null;
		}
		return target;
	}

	private void ExtractAndProcess()
	{
		Console.WriteLine ("extracting...");

		DirectoryInfo d = new DirectoryInfo(outputGameDir);
		
		//Unzip data files and gets regular event log
		var files = d.GetFiles ();
		// Every top-level file in the game folder is opened as a zip; subfolders from earlier
		// extractions are not listed by GetFiles.
		foreach(FileInfo file in files)
		{
			// Takes the part between the last two dots: "game.player.zip" becomes "game.player",
			// then ".player", then "player", which fits the <game>.<player>.zip logs
			// GameLogShipper writes.
			var name = Path.GetExtension(Path.GetFileNameWithoutExtension(file.FullName)).Replace(".","");

			ZipFile z = ZipFile.Read(file.FullName);
			var newDir = outputGameDir + Path.DirectorySeparatorChar + name.ToLower();
			
			// Deletes any existing folder first, so files from an earlier extraction don't mix
			// with the new ones.
			if(Directory.Exists(newDir))
			{
				Directory.Delete(newDir, true);
			}
			
			Directory.CreateDirectory(newDir);
			z.ExtractAll(newDir);
			z.Dispose();
			
			// Deleting the unpacked zip means a later run finds only newly downloaded zips.
			File.Delete(file.FullName);			

			this.FormatStates (newDir);
			this.CreateOnlyActivationLog (newDir);
		}
	}

	private void FormatStates(string directory)
	{
		Console.WriteLine ("formatting states for..." + directory);
		
		// Reads the extracted states folder and writes each state, stripped of attributes and
		// indented, under the same file name into a sibling "formatted states" folder.
		string directoryOut = directory + Path.DirectorySeparatorChar + "formatted states";
		string stateXMLDir = directory + Path.DirectorySeparatorChar + "states";
		
		Directory.CreateDirectory (directoryOut);
		
		var files = Directory.GetFiles(stateXMLDir, "*.xml");
		foreach (string file in files)
		{
			var fileName = Path.GetFileName(file);
			
			// The first state is copied out as init.xml; the copy throws if the player folder is
			// missing (a typed name that is only part of the zip's player name).
			if(fileName == "1.xml")
			{
				System.IO.File.Copy(file, this.outputGameDirPlayer + Path.DirectorySeparatorChar + "init.xml", true);
			}
			
			var xml = File.ReadAllText (file);
			var document = new XmlDocument ();
			document.LoadXml (xml);
			
			RemoveAllAttributes(document);
			
			using (var w = new XmlTextWriter(directoryOut + Path.DirectorySeparatorChar + fileName, null))
			{
				w.Formatting = Formatting.Indented;
				document.Save(w);
			}
		}
	}

	private void CreateOnlyActivationLog(string directory)
	{
		Console.WriteLine ("creating activation logs for ..." + directory);
		// Streams event.log line by line and keeps only activation events; ReadLines throws if the
		// file is missing.
		var log = File.ReadLines(directory + Path.DirectorySeparatorChar + "event.log")
			.Where (line => line.Contains ("UNIT_ACTION_ACTIVATION"));
		System.IO.File.WriteAllLines(directory + Path.DirectorySeparatorChar + "activation.log", log);
	}

	private static void RemoveAllAttributes(XmlDocument doc)
	{
		foreach (XmlElement elem in doc.SelectNodes(".//*")) 
		{
			elem.Attributes.RemoveAll();
		}
	}
}
