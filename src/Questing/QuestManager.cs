/*
 * Tracks one player's quest progress against the shared quest pool, with each quest identified by
 * its series id and id. TakeQuest puts a pool quest into ActiveQuests, and CompleteQuest moves an
 * active quest to CompletedQuests and pays its reward. A completion reported for a quest not yet
 * taken is parked in the preponed list and carried out as soon as TakeQuest accepts that quest.
 * MonsterKilled is the trigger for elimination quests. ToXML writes the three lists in the order
 * ImportFromXML reads them back, and saved ids are mapped back to pool objects so the Contains
 * checks keep matching.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Battlepaths.Sound;
using Battlepaths.Util;
using Battlepaths.Creatures;

namespace Battlepaths.Questing
{
    public class QuestManager
    {
        /// <summary>
        /// Same list object as QuestLoader.QuestList; nothing here adds to or removes from it.
        /// </summary>
        List<Quest> questPool_;
        /// <summary>
        /// Quests whose completion arrived before they were taken; kept apart from ActiveQuests and
        /// CompletedQuests.
        /// </summary>
        List<Quest> preponedQuests_ = new List<Quest>();
        Player player_ { get; set; }
        /// <summary>
        /// Public and replaced wholesale by ImportFromXML, so a reference held across a load sees
        /// the old contents.
        /// </summary>
        public List<Quest> ActiveQuests = new List<Quest>();
        public List<Quest> CompletedQuests = new List<Quest>();

        public QuestManager(Player p)
        {
            questPool_ = QuestLoader.QuestList;
            player_ = p;
        }

        /// <summary>
        /// Returns false for an unknown pair or one already active or completed. A RequiredQuestId
        /// of 0 means no prerequisite; otherwise the prerequisite is looked up in the same series,
        /// e.g. quest 2 requiring 1 in series 5 opens only once (5, 1) is completed.
        /// </summary>
        public bool CanTakeQuest(int seriesId, int questId)
        {
            foreach (Quest q in questPool_)
            {
                if (q.SeriesId == seriesId && q.Id == questId)
                {
                    if(ActiveQuests.Contains(q) || CompletedQuests.Contains(q))
                        return false;

                    int requireId = q.RequiredQuestId;
                    if (requireId == 0)
                        return true;

                    return IsQuestCompleted(seriesId, requireId);
                }
            }
            return false;
        }

        /// <summary>
        /// Completed or preponed quests are ignored, so repeated calls, such as several kills of
        /// the same target, change nothing. An active quest is rewarded and marked completed; an
        /// untaken one is parked in the preponed list.
        /// </summary>
        public void CompleteQuest(int seriesId, int questId)
        {
            Quest quest = null;

            foreach (Quest q in questPool_)
            {
                if (q.SeriesId == seriesId && q.Id == questId)
                {
                    if (CompletedQuests.Contains(q) || preponedQuests_.Contains(q))
                        return;

                    if (ActiveQuests.Contains(q))
                    {
                        CompletedQuests.Add(q);
                        GameState.QueueGameMessage("Completed Quest: " + q.Name);
                        GameState.QueueGameMessage("You are rewarded with: " + q.Reward + " Gold", 6);

                        player_.AddEffectAnimation(new Animatable(3000, 0, 1, 1, "%gQuest Complete!", false, false, null, false, new IntTupel(0, 40)
                            , 1, false));
        
                        player_.ReceiveGold(q.Reward, true, true);
                        SfxMaster.PlaySound("questcomplete");

                        if (q.ScreenText != null)
                        {
                            GameState.PlayfieldScreen.ShowScreenMessage(q.ScreenText, 750, 15000);
                        }
                        // ActiveQuests is left alone inside the loop; the quest is remembered and
                        // removed after it.
                        quest = q;
                    }
                    else
                    {
                        preponedQuests_.Add(q);
                    }
                }
            }

            // When nothing was completed, quest is still null and Remove finds nothing to remove.
            ActiveQuests.Remove(quest);
        }

        public List<Quest> GetActiveQuests(int realmId)
        {
            List<Quest> questList = new List<Quest>();
            // Filters by the realm of the player's current playfield.
            foreach(Quest q in ActiveQuests)
            {
                if (q.RealmId == player_.Playfield.Realm.Id)
                    questList.Add(q);
            }
            return questList;
        }

        public List<Quest> GetCompletedQuests(int realmId)
        {
            List<Quest> questList = new List<Quest>();
            foreach (Quest q in CompletedQuests)
            {
                if (q.RealmId == player_.Playfield.Realm.Id)
                    questList.Add(q);
            }
            return questList;
        }

        /// <summary>
        /// Picks the quest with the highest Id in the series, e.g. active ids 1, 3 and 2 give 3.
        /// Ids of 0 or below never beat the start value, and null comes back when none match.
        /// </summary>
        public Quest GetLastActiveQuest(int seriesId)
        {
            int questId = 0;
            Quest lastQuest = null;

            foreach (Quest q in ActiveQuests)
            {
                if (q.SeriesId == seriesId && q.Id > questId)
                {
                    questId = q.Id;
                    lastQuest = q;
                }
            }
            return lastQuest;
        }

        /// <summary>
        /// Same selection over CompletedQuests; IsSeriesCompleted relies on it.
        /// </summary>
        public Quest GetLastCompletedQuest(int seriesId)
        {
            int questId = 0;
            Quest lastQuest = null;

            foreach (Quest q in CompletedQuests)
            {
                if (q.SeriesId == seriesId && q.Id > questId)
                {
                    questId = q.Id;
                    lastQuest = q;
                }
            }
            return lastQuest;
        }

        /// <summary>
        /// Linear search of the pool; null when the pair is unknown.
        /// </summary>
        public Quest GetQuest(int seriesId, int questId)
        {
            foreach (Quest q in questPool_)
            {
                if (q.SeriesId == seriesId && q.Id == questId)
                    return q;
            }
            return null;
        }

        /// <summary>
        /// Sections are read in the order ToXML writes them, and each list is replaced, not merged.
        /// </summary>
        public void ImportFromXML(XmlReader reader)
        {
            reader.ReadToFollowing("active");
            ActiveQuests = ReadQuests(reader.ReadSubtree());
            reader.ReadToFollowing("completed");
            CompletedQuests = ReadQuests(reader.ReadSubtree());
            reader.ReadToFollowing("preponed");
            preponedQuests_ = ReadQuests(reader.ReadSubtree());
        }

        List<Quest> ReadQuests(XmlReader reader)
        {
            List<Quest> questList = new List<Quest>();
            int seriesId = 0;
            int questId = 0;

            // Each entry is a quest element with seriesId and id attributes; int.Parse throws if
            // either is missing.
            while (reader.ReadToFollowing("quest"))
            {
                seriesId = int.Parse(reader.GetAttribute("seriesId"));
                questId = int.Parse(reader.GetAttribute("id"));
                // A pair that is no longer in the pool is skipped.
                Quest quest = GetQuest(seriesId, questId);
                if (quest != null)
                    questList.Add(quest);
            }
            return questList;
        }

        public bool IsSeriesCompleted(int seriesId)
        {
            // 0 = no followup, hence always completed
            if (seriesId == 0)
                return true;

            // The series is done once its highest-Id completed quest has no follow-up, e.g. with 1
            // → 2 → 3 and only 1 and 2 completed, quest 2 still points to 3, so the result is
            // false.
            Quest lastQuest = GetLastCompletedQuest(seriesId);

            if (lastQuest == null || lastQuest.FollowUpId != 0)
                return false;
            else
                return true;
        }

        public bool IsQuestActive(int seriesId, int questId)
        {
            foreach (Quest q in ActiveQuests)
            {
                if (q.SeriesId == seriesId && q.Id == questId)
                    return true;
            }
            return false;
        }

        public bool IsQuestCompleted(int seriesId, int questId)
        {
            // The pair is resolved in the pool first; an unknown pair returns false.
            foreach (Quest q in questPool_)
            {
                if (q.SeriesId == seriesId && q.Id == questId)
                    return CompletedQuests.Contains(q);
            }
            return false;
        }

        /// <summary>
        /// Check, if a quest for killing the monster type specified in the parameter has been taken. Also works for quests concerning
        /// groups of monsters.
        /// </summary>
        /// <param name="groupId">Id of the monster group to be tested for. Alternatively, also a single monster id can be passed.</param>
        public void MonsterKilled(int groupId)
        {
            foreach (Quest q in questPool_)
            {
                // Only quests of the player's current realm react to the kill.
                if (q.RealmId == player_.Playfield.Realm.Id)
                {
                    if (q.TargetId == groupId && q.Type == QuestType.Elimination)
                        CompleteQuest(q.SeriesId, q.Id);

                    // Group quests complete only when GetGroupSize for the id reports at most 1.
                    // Since CompleteQuest parks untaken quests, kills made before a quest is taken
                    // still count later.
                    if (q.TargetId == groupId && q.Type == QuestType.GroupElimination
                        && player_.Playfield.CreatureManager.GetGroupSize(groupId) <= 1)
                        CompleteQuest(q.SeriesId, q.Id);
                }
            }
        }

        /// <summary>
        /// Returns false if already active and true otherwise, including for a completed quest,
        /// which is left unchanged; a pair not in the pool throws.
        /// </summary>
        public bool TakeQuest(int seriesId, int questId)
        {
            foreach (Quest q in questPool_)
            {
                if (q.SeriesId == seriesId && q.Id == questId)
                {
                    if (ActiveQuests.Contains(q))
                        return false;

                    bool alreadyCompleted = CompletedQuests.Contains(q) || ActiveQuests.Contains(q);
                    if (!alreadyCompleted)
                    {
                        ActiveQuests.Add(q);
                        GameState.QueueGameMessage("Received new quest: " + q.Name);

                        if (preponedQuests_.Contains(q))
                        {
                            // The quest must leave the preponed list before CompleteQuest, which
                            // returns early for preponed quests; it is active by now, so it
                            // completes at once.
                            preponedQuests_.Remove(q);
                            CompleteQuest(q.SeriesId, q.Id);
                        }
                    }
                    return true;
                }
            }
            throw new Exception("Requested quest does not exist.");
        }

        public string ToXML()
        {
            StringBuilder builder = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;

            // Disposing the writer at the end of the using block flushes its output into the
            // builder before ToString reads it.
            using (XmlWriter writer = XmlWriter.Create(builder, settings))
            {
                // WriteRaw inserts the newlines and each quest's XML unescaped, so the text from
                // Quest.ToXML goes into the output as it is.
                writer.WriteRaw("\n");
                writer.WriteStartElement("quests");
                    writer.WriteRaw("\n");
                    writer.WriteStartElement("active");
                        foreach (Quest q in ActiveQuests)
                            writer.WriteRaw(q.ToXML());
                        writer.WriteRaw("\n");
                    writer.WriteEndElement();
                    writer.WriteRaw("\n");
                    writer.WriteStartElement("completed");
                        foreach (Quest q in CompletedQuests)
                            writer.WriteRaw(q.ToXML());
                        writer.WriteRaw("\n");
                    writer.WriteEndElement();
                    writer.WriteRaw("\n");
                    writer.WriteStartElement("preponed");
                        foreach (Quest q in preponedQuests_)
                            writer.WriteRaw(q.ToXML());
                        writer.WriteRaw("\n");
                    writer.WriteEndElement();
                    writer.WriteRaw("\n");
                writer.WriteEndElement();
            }
            return builder.ToString();
        }
    }
}
