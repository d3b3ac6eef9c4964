// Stand-in for the database of a Vellelia server (another program of the product), as far as the
// services of this program use it: one XML file, read for every request and written back when a
// request changes it, so that it can be seeded, edited and read while the program runs:
//
//   <services>
//     <user name="operator" password="secret" />
//     <session id="8d0f…" user="operator" released="true" />
//     <site name="Plant"><EquipmentInformation xmlns="http://www.mesa.org/xml/B2MML-V0401">…</EquipmentInformation></site>
//     <conflict relation="Class" type="Add" element="EquipmentClass" id="Mixer" />
//     <view module="Planning" location="Site.Line1" name="Batches">
//       <field name="Batch" /><field name="Operator" readOnly="true" />
//     </view>
//     <record setId="1" module="Planning" location="Site.Line1"><field name="Batch">B1</field></record>
//     <sample item="Site.Area.M1" property="Energy" type="Forecast" time="2024-03-01T10:00:00Z" value="1.5" quality="Bad" />
//     <calendar user="operator">the calendar XML, as text</calendar>
//     <mail>the message as the SMTP client sent it</mail>
//   </services>
//
// Users, sites and views are what a Vellelia server is configured with; the other elements are
// written by the services (sessions opened and released, conflicts recorded, records, samples and
// calendars submitted, mails accepted) and may be seeded as well. A missing file starts empty.
using System;
using System.IO;
using System.Xml;

namespace Plant2BusinessServices
{
	public sealed class ServiceData
	{
		readonly string path;
		readonly object gate = new object();

		public ServiceData(string path)
		{
			this.path = Path.GetFullPath(path);
			if (!File.Exists(this.path))
				File.WriteAllText(this.path, "<services />");
		}

		/// <summary>Runs read on the data as the file holds it now.</summary>
		public T Read<T>(Func<XmlElement, T> read)
		{
			lock (this.gate)
			{
				return read(load());
			}
		}

		/// <summary>Runs change on the data and writes the data back to the file.</summary>
		public T Change<T>(Func<XmlElement, T> change)
		{
			lock (this.gate)
			{
				XmlElement data = load();
				T result = change(data);
				data.OwnerDocument.Save(this.path);
				return result;
			}
		}

		XmlElement load()
		{
			XmlDocument document = new XmlDocument();
			document.Load(this.path);
			return document.DocumentElement;
		}

		/// <summary>Adds an element to the data, with its attributes given as name, value pairs.</summary>
		public static XmlElement Add(XmlElement data, string name, params string[] attributes)
		{
			XmlElement element = data.OwnerDocument.CreateElement(name);
			for (int i = 0; i < attributes.Length; i += 2)
				element.SetAttribute(attributes[i], attributes[i + 1]);
			return (XmlElement)data.AppendChild(element);
		}

		/// <summary>Opens a session of a user whose password matches, and returns its id.</summary>
		public static string OpenSession(XmlElement data, string user, string password)
		{
			if (!IsUser(data, user, password))
				throw new UnauthorizedAccessException("Invalid user name or password");
			string id = Guid.NewGuid().ToString();
			Add(data, "session", "id", id, "user", user);
			return id;
		}

		/// <summary>Marks an open session released; returns its user, or null when there is no such open session.</summary>
		public static string ReleaseSession(XmlElement data, string id)
		{
			XmlElement session = OpenSessionElement(data, id);
			if (session == null)
				return null;
			session.SetAttribute("released", "true");
			return session.GetAttribute("user");
		}

		/// <summary>The user of an open session, or of a user name and password that match; else an exception.</summary>
		public static string CheckCredentials(XmlElement data, string user, string password, string session)
		{
			if (!string.IsNullOrEmpty(session))
			{
				XmlElement open = OpenSessionElement(data, session);
				if (open != null)
					return open.GetAttribute("user");
			}
			else if (IsUser(data, user, password))
				return user;
			throw new UnauthorizedAccessException("Invalid credentials");
		}

		static bool IsUser(XmlElement data, string user, string password)
		{
			foreach (XmlElement u in data.SelectNodes("user"))
				if (u.GetAttribute("name") == user && u.GetAttribute("password") == (password ?? ""))
					return true;
			return false;
		}

		static XmlElement OpenSessionElement(XmlElement data, string id)
		{
			foreach (XmlElement s in data.SelectNodes("session"))
				if (s.GetAttribute("id") == id && s.GetAttribute("released") != "true")
					return s;
			return null;
		}
	}
}
