/*
 * Writes every grid and every variable on the VariablesScreen into one XML file under a relative
 * XML folder. It also deletes such files and converts bool and int arrays to and from
 * comma-separated text. SaveXML reads GridManager.instance and UIController.instance directly, so
 * both must be initialised first.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using System.IO;
using GridUI;
using Debug = UnityEngine.Debug;

public static class XMLHelper
{
	/// <summary>
	/// The extension of filename is dropped and .xml added, so "tune.bin" becomes XML/tune.xml, and
	/// the XML folder must already exist. A grid counts as 3D when zStepArrayRaw is non-null, which
	/// adds vertz and zSteps. The method always returns true; failures throw.
	/// </summary>
	public static bool SaveXML(string filename)
	{
		string filenameBase = Path.ChangeExtension(filename, null);

		var writer = XmlWriter.Create("XML/"+filenameBase+".xml");

		writer.WriteStartDocument();

		writer.WriteStartElement("Data");
		writer.WriteAttributeString("ecu-id", "p944-4n");

		for(int i = 0; i < GridManager.instance.grids.Count; ++i)
		{
			bool threeDGrid = GridManager.instance.grids[i].zStepArrayRaw != null;
			writer.WriteStartElement("Grid");
			writer.WriteAttributeString("name", GridManager.instance.grids[i].gridName);
			writer.WriteAttributeString("vertx", GridManager.instance.grids[i].xStepArrayRaw.Length.ToString());

			if(threeDGrid)
			{
				writer.WriteAttributeString("vertz", GridManager.instance.grids[i].zStepArrayRaw.Length.ToString());
			}

			writer.WriteElementString("Heights", IntsToString(GridManager.instance.grids[i].dataPointsRaw));
			writer.WriteElementString("xSteps", IntsToString(GridManager.instance.grids[i].xStepArrayRaw));
			if(threeDGrid)
			{
				writer.WriteElementString("zSteps", IntsToString(GridManager.instance.grids[i].zStepArrayRaw));
			}
			writer.WriteEndElement();
		}

		VariablesScreen varScreen = UIController.instance.Get<VariablesScreen>();
		writer.WriteStartElement("Options");
		for(int i = 0; i < varScreen.GetNumStats(); ++i)
		{
			// Variable names may contain characters not allowed in XML names; EncodeLocalName
			// escapes them, so a space becomes _x0020_.
			writer.WriteAttributeString(XmlConvert.EncodeLocalName(varScreen.GetName(i)), varScreen.GetValue(i).ToString());
		}
		writer.WriteEndElement();

		writer.WriteEndElement();

		writer.WriteEndDocument();

		writer.Close();

		return true;
	}

	static void LoadXML(XmlDocument xmlDoc, XMLData data)
	{

	}

	public static bool LoadXMLFromRoot(string filename, XMLData data)
	{
		return true;
	}

	public static bool LoadXMLFromResources(string filename, XMLData data)
	{
		return true;
	}

	/// <summary>
	/// Parses the file before deleting it, so a file that is not well-formed XML throws and is left
	/// in place. Setting XmlResolver to null stops external references from being fetched.
	/// </summary>
	public static bool DeleteXML(string filename)
	{
		XmlDocument xmlDocument = new XmlDocument();
		xmlDocument.XmlResolver = null;
		string filenameBase = Path.ChangeExtension(filename, null);
		string path = "XML/"+filenameBase+".xml";

		if (!File.Exists(path))
		{
			AugDebug.Log("Resource not found at: " + filename);
			return false;
		}

		xmlDocument.Load(path);

		File.Delete(path);
		
		return true;
	}
	
	/// <summary>
	/// Every value gets a trailing comma: {true, false} gives "True,False,".
	/// </summary>
	public static string BoolsToString(bool[] myBools)
	{
		string s = "";
		
		foreach(bool b in myBools)
		{

			s += (b).ToString() + ",";

		}
		
		return s;
	}
	
	/// <summary>
	/// Chunks that fail to parse are skipped, including the empty one after a trailing comma, so
	/// BoolsToString output round-trips; a null string throws.
	/// </summary>
	public static bool[] StringToBools(string myString)
	{
		List<bool> s = new List<bool>();
		var chunks = myString.Split(',');
		
		
		for(int v = 0; v < chunks.Length; ++v)
		
		{
			bool temp;
			if(bool.TryParse(chunks[v].Trim(), out temp))
				s.Add(temp);	
		}
		
		return s.ToArray();
	}
	
	/// <summary>
	/// "1, 2,x,3," gives {1, 2, 3}: whitespace is trimmed and bad chunks are dropped.
	/// </summary>
	public static int[] StringToInts(string myString)
	{
		List<int> s = new List<int>();
		var chunks = myString.Split(',');
		for(int v = 0; v < chunks.Length; ++v)
		{
			int temp;
			if(int.TryParse(chunks[v].Trim(), out temp))
				s.Add(temp);	
		}
		return s.ToArray();
	}
	
	/// <summary>
	/// {3, 7} gives "3,7,", and an empty array gives an empty string.
	/// </summary>
	public static string IntsToString(int[] myInts)
	{
		string s = "";
		
		foreach(int b in myInts)
			s += b.ToString()+",";
		
		return s;
	}
	
}
