/*
 * Checks the strings two ways: in a started game, through the settings label and StringManager
 * lookups, and directly on XMLParser with a small document.
 */
using UnityEngine;
using Xunit;

public class StringsTests
{
	[Fact]
	public void StringsLoadThroughTheParserAndReachTheUI()
	{
		Shell shell = TestGame.Start();
		shell.Wait(7f);
		Assert.True(shell.Click("SettingsButton"));
		// GameState loaded the strings file at start; the settings' localized label shows its string.
		Assert.Equal("Music", GameObject.Find("MusicButtonLabel").GetComponent<UnityEngine.UI.Text>().text);
		Assert.Equal("Sign in", StringManager.GetString("signInBtn"));
		// the [BTN_ token is replaced by the processed text
		Assert.Equal("Press Back to resume", StringManager.GetString("menuHint"));
		// An unknown key gives null when the second argument is false.
		Assert.Null(StringManager.GetString("noSuchKey", false));
		Assert.Equal("", TestGame.Errors());
	}

	[Fact]
	public void ParserKeepsAttributesTextAndRepeatedChildren()
	{
		XMLNode root = new XMLParser().Parse("<resources><string name=\"a\">A &amp; B</string><string name=\"b\"><![CDATA[<b>]]></string></resources>");
		XMLNodeList strings = ((XMLNode)root.GetNodeList("resources")[0]).GetNodeList("string");
		Assert.Equal(2, strings.Count);
		Assert.Equal("a", ((XMLNode)strings[0])["@name"]);
		// The &amp; entity comes back decoded, and the CDATA section below comes back as its raw
		// text.
		Assert.Equal("A & B", ((XMLNode)strings[0])["_text"]);
		Assert.Equal("<b>", ((XMLNode)strings[1])["_text"]);
		// The path walks resources, its first node, its string list, the second entry, then the
		// name attribute, giving b.
		Assert.Equal("b", root.GetValue("resources>0>string>1>@name"));
	}
}
