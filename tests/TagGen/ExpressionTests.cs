/*
 * Checks the template expression functions one at a time by generating variable.dbf from a small
 * equip.dbf. Generate builds fresh tables in a workspace and wraps the given input elements and
 * value expression in a template with optional output and input attributes. It then runs Add and
 * returns each written row with its separator turned into '='. The division test builds its own
 * tables to see a failed run.
 */
using System.Collections.Generic;
using System.Linq;
using Torleren.PelnoVik.TagGen;
using Xunit;

namespace TagGen.Tests
{
	/// <summary>
	/// Each expression function, evaluated per input record while generating: the value field of
	/// variable.dbf receives the expression; equip.dbf holds P1 (PUMP), P2 (PUMP) and V1 (VALVE).
	/// </summary>
	public class ExpressionTests
	{
		/// <summary>Runs Add and returns "name=value" per generated record.</summary>
		private static List<string> Generate(string anInput, string aValue, string anOutputAttributes = "", string anInputAttributes = "")
		{
			using (Workspace space = new Workspace())
			{
				space.Table("equip.dbf", new[] { "NAME:8", "TYPE:8", "PROPS:40" },
					new[] { "P1", "PUMP", "speed=10;unit=rpm" }, new[] { "V1", "VALVE", "size=4;" }, new[] { "P2", "PUMP", "unit=l/s;speed=20" });
				space.Table("alarm.dbf", new[] { "EQUIP:8", "TAG:8", "MSG:16" },
					new[] { "P1", "A1", "High" }, new[] { "P2", "A3", "Trip" }, new[] { "P1", "A2", "Low" });
				space.Table("variable.dbf", new[] { "TAG:8", "VALUE:60" });
				// The props field is declared in every template so that {in.props} resolves; the
				// third and fourth arguments are the output and input attributes.
				string template = Workspace.Template(@"<field name=""props""/>" + anInput,
					@"<field name=""tag"">{in.name}</field><field name=""value"">" + aValue + "</field>", anOutputAttributes, anInputAttributes);
				string log;
				Assert.True(space.Run(new Engine(), template, ProcessMode.Add, out log), log);
				// The expected rows are in tag order P1, P2, V1, not in input order; a value
				// holding '=' gives rows such as "P1=unit=rpm".
				return space.Rows("variable.dbf").Select(r => r.Replace('|', '=')).ToList();
			}
		}

		[Fact]
		public void SelectGathersTheMatchingRecordsOfATable()
		{
			// Only alarm rows whose equip matches the current name are gathered, in alarm.dbf
			// order, so P1 gets A1 then A2 and V1 gets none.
			Assert.Equal(new List<string> { "P1=A1:High,A2:Low", "P2=A3:Trip", "V1=" },
				Generate(@"<table name=""alarms"" file=""alarm.dbf"">
				             <field name=""equip""/><field name=""tag""/><field name=""msg""/>
				             <array name=""mine"">{Select('tag,msg', '{in.alarms.equip}={in.name}')}</array>
				           </table>",
					"{Join('{in.alarms.mine}', ':', ',')}"));
		}

		[Fact]
		public void JoinWritesNamesAndValues()
		{
			// Split names the parts by position; V1's trailing ';' leaves an empty part 1, which
			// Join writes as the name alone.
			Assert.Equal(new List<string> { "P1=0:speed=10,1:unit=rpm", "P2=0:unit=l/s,1:speed=20", "V1=0:size=4,1" },
				Generate(@"<array name=""parts"">{Split('{in.props}', ';')}</array>", "{Join('{in.parts}', ':', ',')}"));
		}

		[Fact]
		public void SplitFillsAnArrayByPosition()
		{
			Assert.Equal(new List<string> { "P1=unit=rpm", "P2=speed=20", "V1=" },
				Generate(@"<array name=""parts"">{Split('{in.props}', ';')}</array>", "{in.parts[1]}"));
		}

		[Fact]
		public void SubStringCutsWithinTheText()
		{
			Assert.Equal(new List<string> { "P1=PUM", "P2=PUM", "V1=VAL" },
				Generate(string.Empty, "{SubString('{in.type}', '0', '3')}"));
		}

		[Fact]
		public void ConcatJoinsArraysAndStringsIntoOne()
		{
			// ToProperty drops V1's empty trailing part, and Concat adds the plain string as an
			// entry named name, giving "size=4,name=V1".
			Assert.Equal(new List<string> { "P1=speed=10,unit=rpm,name=P1", "P2=unit=l/s,speed=20,name=P2", "V1=size=4,name=V1" },
				Generate(@"<array name=""kv"">{ToProperty('{in.props}', '=', ';')}</array>
				           <array name=""all"">{Concat('{in.kv}', '{in.name}')}</array>",
					"{Join('{in.all}', '=', ',')}"));
		}

		[Fact]
		public void ToPropertyReadsNameValuePairs()
		{
			Assert.Equal(new List<string> { "P1=rpm", "P2=l/s", "V1=" },
				Generate(@"<array name=""kv"">{ToProperty('{in.props}', '=', ';')}</array>", "{in.kv[unit]}"));
		}

		[Fact]
		public void DataHashFollowsTheInputRecord()
		{
			// The input attribute hash="true" lets DataHash be used; Substring(3) drops "P1=" and
			// leaves the 32 hex digits, which differ for each record.
			List<string> rows = Generate(string.Empty, "{DataHash({in})}", string.Empty, @"hash=""true""");
			string[] hashes = rows.Select(r => r.Substring(3)).ToArray();
			Assert.All(hashes, h => Assert.Matches("^[0-9a-f]{32}$", h));
			Assert.Equal(3, hashes.Distinct().Count());
		}

		[Fact]
		public void MatchFiltersByWildcardPattern()
		{
			Assert.Equal(new List<string> { "P1=x", "P2=x" }, Generate(string.Empty, "x", @"filter=""{in.name}=P%d"""));
		}

		[Fact]
		public void ArithmeticFollowsPrecedenceAndKeepsCalculatorValues()
		{
			// seq keeps its value from record to record: 10-4=6, 6/2=3 and 3*1=3 is added each
			// time, giving 3, 6, 9. 12/2/3 divides left to right to 2, not 18.
			Assert.Equal(new List<string> { "P1=3", "P2=6", "V1=9" },
				Generate(@"<calculator name=""seq"">{in.seq}+(10-4)/2*1</calculator>", "{in.seq}"));
			Assert.Equal(new List<string> { "P1=2", "P2=2", "V1=2" },
				Generate(@"<calculator name=""q"">12/2/3</calculator>", "{in.q}"));
		}

		[Fact]
		public void DivisionByZeroStopsTheRunNamingTheElement()
		{
			using (Workspace space = new Workspace())
			{
				space.Table("equip.dbf", new[] { "NAME:8", "TYPE:8" }, new[] { "P1", "PUMP" });
				space.Table("variable.dbf", new[] { "TAG:8", "VALUE:8" });
				string template = Workspace.Template(@"<calculator name=""bad"">1/0</calculator>", @"<field name=""tag"">{in.name}</field>");
				string log;
				Assert.False(space.Run(new Engine(), template, ProcessMode.Add, out log));
				// The message names the calculator as t.in.bad, and nothing is written.
				Assert.Contains("Division by zero. in t.in.bad", log);
				Assert.Empty(space.Rows("variable.dbf"));
			}
		}

		[Fact]
		public void LogicCombinesConditions()
		{
			// not binds only to the condition after it, so the first filter keeps P1 and V1 and
			// the second keeps only P1.
			Assert.Equal(new List<string> { "P1=x", "V1=x" },
				Generate(string.Empty, "x", @"filter=""( '{in.type}=PUMP' and not '{in.name}=P2' ) or '{in.name}=V1'"""));
			Assert.Equal(new List<string> { "P1=x" },
				Generate(string.Empty, "x", @"filter=""not '{in.name}=P2' and '{in.type}=PUMP'"""));
		}
	}
}
