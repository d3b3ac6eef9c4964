/*
 * Rewrites saved Knowledge favorites in the project XML so their Filter text uses "Sample
 * DateTime" in place of "SampleDateTime". PerformUpgrade takes the upgrader's XmlDocument, and
 * changeFilterValue edits it in place.
 */
using System;
using System.Xml;
using Torleren.Vellelia.Server.UpgradeServices;
using Torleren.Common.UpgradeServices;

namespace Torleren.Vellelia.Knowledge.Server.Upgrades
{
	public class V5_0_4953_SampleDateTimeRename : ReferenceUpgrade
  {
    private const string referenceName = "Torleren.Vellelia.Knowledge.Server";
    /// <summary>
    /// Selects Item elements at any depth that have the favorite descriptor type and a child
    /// Property element whose text is Knowledge.
    /// </summary>
    const string knowledgeFavoritePath = "descendant::Item[@type='Torleren.Vellelia.General.Common.FavoriteDescriptor,Torleren.Vellelia.General.Common'][Property='Knowledge']";

    public override string ReferenceNameBeforeUpgrade
    {
      get { return referenceName; }
    }

    public override Version FrameworkVersion
    {
      get { return new Version(5, 0, 4025, 0); }
    }

    public override Version ReferenceVersion
    {
      get { return new Version(5, 0, 4953, 0); }
    }

    public override void PerformUpgrade(XmlUpgrader xmlUpgrader, UpgradeMessageCollection upgradeMessages)
    {
      XmlDocument xmlDocument = xmlUpgrader.XmlDocument;
      changeFilterValue(xmlDocument);
    }

    private static void changeFilterValue(XmlDocument xmlDocument)
    {
      XmlNodeList knowledgeFavorites = xmlDocument.SelectNodes(knowledgeFavoritePath);
      if (knowledgeFavorites != null)
      {
        foreach (XmlNode knowledgeFavorite in knowledgeFavorites)
        {
          XmlNode filterProperty = knowledgeFavorite.SelectSingleNode("Property[@name='Filter']");
          // This is a plain substring replace, so "SampleDateTime={x}" becomes "Sample
          // DateTime={x}", and a filter without that text is written back unchanged.
          filterProperty.InnerText = filterProperty.InnerText.Replace("SampleDateTime", "Sample DateTime");
        }
      }
    }
  }
}
