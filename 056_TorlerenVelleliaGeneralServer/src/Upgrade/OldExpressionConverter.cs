/*
 * Copies the text of an old expression property to its replacement on every Item element of the
 * given reference and type, then deletes the old property. An item that already has the new
 * property keeps it, and each copy is logged as an information message naming the item.
 */
using System.Xml;
using Torleren.Common.UpgradeServices;
using Torleren.Vellelia.Server.UpgradeServices;

namespace Torleren.Vellelia.General.Server.Upgrade
{
	/// <summary>
	/// Moves the text of a stored expression property of the old real-time expressions to the
	/// property that replaced it.
	/// </summary>
	public static class OldExpressionConverter
	{
		public static void PerformUpgrade(XmlUpgrader xmlUpgrader, UpgradeMessageCollection upgradeMessages, string reference,
			string type, string oldPropertyName, string newPropertyName)
		{
			XmlNodeList items = xmlUpgrader.XmlDocument.SelectNodes("//Item[@reference='" + reference + "' and @type='" + type + "']");
			foreach (XmlNode item in items)
			{
				XmlNode oldProperty = xmlUpgrader.GetPropertyNode(item, oldPropertyName);
				if (oldProperty != null && oldProperty.InnerText.Length > 0 && xmlUpgrader.GetPropertyNode(item, newPropertyName) == null)
				{
					xmlUpgrader.InsertPropertyValue(item, newPropertyName, false, oldProperty.InnerText);
					upgradeMessages.Add(UpgradeMessageLevel.Information, "{0}: {1} moved to {2}.",
						item.Attributes["name"].Value, oldPropertyName, newPropertyName);
				}
			}
			// Runs for all matching items after the loop, so the old value is dropped also where
			// it was empty or the new property already existed.
			xmlUpgrader.RemoveProperty(reference, type, oldPropertyName);
		}
	}
}
