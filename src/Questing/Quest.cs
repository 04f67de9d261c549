/*
 * Holds one quest's data: series and id, the required and follow-up ids, texts for intro, pending
 * and completed stages, plus goal, reward, target and type. The Set methods replace whole text
 * lists. ToXML writes only the series id and the id, as a single quest element with no XML
 * declaration.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace Battlepaths.Questing
{
	public class Quest
	{
		private List<string> completedTextParts = new List<string>();
		private List<string> introTextParts = new List<string>();
		private List<string> pendingTextParts = new List<string>();

		public List<string> CompletedTextParts
		{
			get { return completedTextParts; }
		}
		public int FollowUpId { get; set; }
		public string FinishedText { get; set; }
		public string GoalText { get; set; }
		public int Id { get; set; }
		public List<string> IntroTextParts
		{
			get { return introTextParts; }
		}
		public string Name { get; set; }
		public int RealmId { get; set; }
		public List<string> PendingTextParts
		{
			get { return pendingTextParts; }
		}
		public int RequiredQuestId { get; set; }
		public int Reward { get; set; }
		public string ScreenText { get; set; }
		public int SeriesId { get; set; }
		public int TargetId { get; set; }
		public QuestType Type { get; set; }

		public void SetCompletedTextParts(List<string> textParts)
		{
			// Stores the given list itself, so the getter then returns the caller's instance. The
			// same holds for the other two setters.
			completedTextParts = textParts;
		}

		public void SetIntroTextParts(List<string> textParts)
		{
			introTextParts = textParts;
		}

		public void SetPendingTextParts(List<string> textParts)
		{
			pendingTextParts = textParts;
		}

		public string ToXML()
		{
			StringBuilder xml = new StringBuilder();

			XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
			xmlWriterSettings.OmitXmlDeclaration = true;

			using (XmlWriter writer = XmlWriter.Create(xml, xmlWriterSettings))
			{
				// A raw newline comes before the element, so series 2, id 3 yields a newline
				// followed by <quest seriesId="2" id="3" />.
				writer.WriteRaw("\n");

				writer.WriteStartElement("quest");

				writer.WriteAttributeString("seriesId", SeriesId.ToString());
				writer.WriteAttributeString("id", Id.ToString());

				writer.WriteEndElement();
			}

			return xml.ToString();
		}
	}
}
