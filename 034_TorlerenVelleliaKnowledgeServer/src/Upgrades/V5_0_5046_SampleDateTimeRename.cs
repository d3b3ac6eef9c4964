/*
 * Rewrites saved Knowledge favorites so their Filter text says "Sample Period" in place of "Sample
 * DateTime". Before the rename, any existing "Sample Period" entry is cut from the filter, because
 * otherwise the rename would leave two entries with that name. PerformUpgrade passes the
 * upgrader's XmlDocument to changeFilterValue, which edits each matching favorite in place.
 */
using System;
using System.Xml;
using Torleren.Common;
using Torleren.Vellelia.General.Common;
using Torleren.Vellelia.Server.UpgradeServices;
using Torleren.Common.UpgradeServices;
using System.Text.RegularExpressions;

namespace Torleren.Vellelia.Knowledge.Server.Upgrades
{
	public class V5_0_5046_SampleDateTimeRename : ReferenceUpgrade
  {
    private const string referenceName = "Torleren.Vellelia.Knowledge.Server";
    const string knowledgeFavoritePath = "descendant::Item[@type='Torleren.Vellelia.General.Common.FavoriteDescriptor,Torleren.Vellelia.General.Common'][Property='Knowledge']";

    public override string ReferenceNameBeforeUpgrade
    {
      get { return referenceName; }
    }

    public override Version FrameworkVersion
    {
      get { return new Version(5, 0, 4144, 0); }
    }

    public override Version ReferenceVersion
    {
      get { return new Version(5, 0, 5046, 0); }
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
          string filterValue = filterProperty.InnerText;
          // Favorites whose filter is empty or lacks "Sample DateTime" are left untouched.
          if (!string.IsNullOrEmpty(filterValue) && filterValue.Contains(@"Sample DateTime"))
          {
            if (!string.IsNullOrEmpty(filterValue)) // there are some existing knowledge favorites filters
            {
              if (filterValue.Contains(@"Sample DateTime"))
              {
                // Matches each name={value} pair. The name runs up to an equals sign without
                // crossing a comma, and the value stops at the first closing brace.
                Regex regex = new Regex(@"(?<name>[^=,]*)={(?<value>.*?)}");
                MatchCollection matches = regex.Matches(filterValue);
                foreach (Match match in matches)
                {
                  string name = match.Groups["name"].Value.Trim();

                  if (name == "Sample Period")
                  {
                    // Remove the matched content, expand the range to remove a comma separator if any
                    int index = match.Index;
                    int length = match.Length;
                    // Taking the preceding comma keeps the list well formed. In "Sample
                    // DateTime={a},Sample Period={b}" the second match starts at 20, so the
                    // removal starts at index 19 and takes one extra character, leaving "Sample
                    // DateTime={a}".
                    if (index > 1 && filterValue[index - 1] == ',')
                    {
                      index--;
                      length++;
                    }
                    filterValue = filterValue.Remove(index, length);
                  }
                }
              }

              // Continuing that example, the remaining entry becomes "Sample Period={a}".
              filterProperty.InnerText = filterValue.Replace("Sample DateTime", "Sample Period");
            }
          }
        }
      }
    }
  }
}
