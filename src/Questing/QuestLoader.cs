/*
 * Builds the game's single quest catalogue from the quest data XML file the first time the class
 * is touched. The static constructor walks each QuestSeries element and hands its subtree to
 * ReadQuestSeries, which uses ReadTextParts for the multi-part texts. It then stamps the series'
 * realm id onto every quest that comes back. Numeric attributes go through int.Parse, so a missing
 * or non-numeric one throws and the type fails to initialise.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Battlepaths.Questing
{
    internal static class QuestLoader
    {
        /// <summary>
        /// Contains all quests of the game. Non static parts are stored along with the save games.
        /// </summary>
        static List<Quest> questList_;
        /// <summary>
        /// The list object itself is returned, so every QuestManager shares these same Quest
        /// instances.
        /// </summary>
        public static List<Quest> QuestList
        {
            get { return questList_; }
        }

        static QuestLoader()
        {
            questList_ = new List<Quest>();

            using (XmlReader reader = XmlReader.Create("Content/Data/questdata.xml"))
            {
                while (reader.ReadToFollowing("QuestSeries"))
                {
                    List<Quest> qList = new List<Quest>();
                    int seriesId = int.Parse(reader.GetAttribute("id"));
                    int realmId = int.Parse(reader.GetAttribute("realmId"));
                    // The subtree reader limits the parse to this series, so quests of the next
                    // series are not picked up.
                    qList = ReadQuestSeries(reader.ReadSubtree(), seriesId);
                    foreach (Quest q in qList)
                    {
                        // The realm comes from the series element, so all quests of a series share
                        // it.
                        q.RealmId = realmId;
                        questList_.Add(q);
                    }
                }
            }
        }

        static List<Quest> ReadQuestSeries(XmlReader reader, int seriesId)
        {
            List<Quest> questList = new List<Quest>();
            reader.Read();

            // start element
            while (reader.ReadToFollowing("Quest"))
            {
                Quest newQuest = new Quest();

                newQuest.Id = int.Parse(reader.GetAttribute("id"));
                newQuest.FollowUpId = int.Parse(reader.GetAttribute("followup"));
                newQuest.RequiredQuestId = int.Parse(reader.GetAttribute("required"));
                newQuest.TargetId = int.Parse(reader.GetAttribute("targetid"));
                newQuest.Name = reader.GetAttribute("name");
                newQuest.Reward = int.Parse(reader.GetAttribute("reward"));
                newQuest.SeriesId = seriesId;
                string qType = reader.GetAttribute("type");

                // A type string outside these cases matches nothing and leaves Type as a new Quest
                // holds it.
                switch (qType)
                {
                    case "Elimination": newQuest.Type = QuestType.Elimination; break;
                    case "GroupElimination": newQuest.Type = QuestType.GroupElimination; break;
                    case "Visit": newQuest.Type = QuestType.Visit; break;
                }

                // Sections are found by forward search, so within a Quest they must appear as
                // intro, pending, completed, goal, finished; an absent one would be searched for
                // further on in the series.
                reader.ReadToFollowing("intro");
                newQuest.SetIntroTextParts(ReadTextParts(reader.ReadSubtree()));

                reader.ReadToFollowing("pending");
                newQuest.SetPendingTextParts(ReadTextParts(reader.ReadSubtree()));

                reader.ReadToFollowing("completed");
                newQuest.SetCompletedTextParts(ReadTextParts(reader.ReadSubtree()));

                reader.ReadToFollowing("goal");
                // Read steps onto the element's text node, whose Value is the text; an empty
                // element yields its end tag and an empty string.
                reader.Read();
                newQuest.GoalText = reader.Value;

                reader.ReadToFollowing("finished");
                reader.Read();
                newQuest.FinishedText = reader.Value;

                // this part might be missing; it is looked for only after finished, inside this quest
                reader.Read();
                // The preceding Read moves from finished's text to its end tag, so the sibling
                // search runs at finished's level and stops at the end of the Quest.
                if(reader.ReadToNextSibling("screenText"))
                {
                    reader.Read();
                    newQuest.ScreenText = reader.Value;
                }

                questList.Add(newQuest);
            }
            return questList;
        }

        static List<string> ReadTextParts(XmlReader reader)
        {
            List<string> textList = new List<string>();
            // The subtree holds one intro, pending or completed element, so the search ends at its
            // close and parts come back in document order.
            while (reader.ReadToFollowing("part"))
            {
                reader.Read();
                textList.Add(reader.Value);
            }
            return textList;
        }
    }
}
