/*
 * Holds one quest event: its conditions, its effects, its activation and completion flags, and the
 * level it belongs to. An event is built in code, read from a versioned binary stream whose
 * optional fields depend on the version, or copied by TemplateClone, and Save always writes every
 * field. OnGameEvent passes each game event to every condition. Once all conditions report
 * complete, it applies every effect and notifies the quest manager, then either rearms an infinite
 * event or leaves the event complete.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SelroVan.GameData;
using SelroVan.GameEvents;

namespace SelroVan.QuestEvents
{
    public class QuestEvent
    {
        public string name;
        public bool isShowAsObjective;
        public int challengeId;
        public bool isInfinite;
       
        private int _id;
        private string _textId = string.Empty;
        private List<QuestCondition> _conditions;
        private List<QuestEffect> _effects;
        private readonly LevelData _level;
        private bool _isComplete;
        private bool _isActive;
        /// <summary>
        /// This is the turn at which the event was last activated, and 1 serves as the value when
        /// the turn is unknown.
        /// </summary>
        private int _activationTurn = 1;

        public QuestEvent(string name, int id, LevelData level)
        {
            this.name = name;
            _id = id;
            _conditions = new List<QuestCondition>();
            _effects = new List<QuestEffect>();
            _level = level;

            isActive = true;
        }

        public QuestEvent(BinaryReader input, int version, LevelData level)
        {
            _conditions = new List<QuestCondition>();
            _effects = new List<QuestEffect>();

            _level = level;

            // Version 5 carries one extra byte, which is read and discarded to keep the stream
            // aligned.
            if (version == 5) 
            {
                input.ReadByte();
            }

            if (version > 5)
            {
                isShowAsObjective = input.ReadBoolean();
                challengeId = input.ReadInt32();
            }

            name = input.ReadString();
            _id = input.ReadInt32();

            if (version > 1)
            {
                // The setter runs while _conditions is still empty, so it only records the level's
                // current turn, and a stored turn read below may replace it.
                isActive = input.ReadBoolean();
            }

            if(version > 7)
            {
                isInfinite = input.ReadBoolean();
            }

            var numConditions = input.ReadInt32();
            for (int i = 0; i < numConditions; i++)
            {
                // Conditions and effects are read in stored order and attached through
                // AddCondition and AddEffect, so each one gets this event as its owner.
                var condition = new QuestCondition(input, version);
                AddCondition(condition);
            }

            var numEffects = input.ReadInt32();
            for (int i = 0; i < numEffects; i++)
            {
                var effect = new QuestEffect(input, version);
                AddEffect(effect);
            }

            if (version > 3)
            {
                _textId = input.ReadString();
            }

            if (version > 11)
            {
                _isComplete = input.ReadBoolean();
            }

            if(version > 12)
            {
                _activationTurn = input.ReadInt32();
                // A stored 0 is treated as unset and raised to 1, the field's default.
                if(_activationTurn == 0)
                {
                    this._activationTurn = 1;
                }
            }
        }

        public bool isActive
        {
            get { return _isActive; }
            // Activating records the level's current turn and calls OnActivate on each condition.
            // Deactivating, or having no level, changes only the flag.
            set
            {
                _isActive = value;
                if (_isActive && _level != null )
                {
                    _activationTurn = _level.currentTurn;

                    foreach (var condition in _conditions)
                    {
                        condition.OnActivate();
                    }            
                }
            }
        }

        public void Save(BinaryWriter output)
        {
            // The newest layout is written regardless of the version the event was read from, in
            // the order the reader expects.
            output.Write(isShowAsObjective);
            output.Write(challengeId);
            output.Write(name);
            output.Write(_id);
            output.Write(isActive);
            output.Write(isInfinite);

            output.Write(_conditions.Count);
            foreach (var condition in _conditions)
            {
                condition.Save(output);
            }

            output.Write(_effects.Count);
            foreach (var effects in _effects)
            {
                effects.Save(output);
            }

            output.Write(_textId);
            output.Write(_isComplete);
            output.Write(_activationTurn);
        }

        public void AddCondition(QuestCondition condition)
        {
            // Null is ignored; otherwise the condition's owner is set to this event.
            if (condition == null)
                return;
            _conditions.Add(condition);
            condition.SetOwner(this);
        }

        public void RemoveCondition(int index)
        {
            _conditions.RemoveAt(index);
        }

        public void AddEffect(QuestEffect effect)
        {
            if (effect == null)
                return;
            _effects.Add(effect);
            effect.SetOwner(this);
        }

        public void RemoveEffect(int index)
        {
            _effects.RemoveAt(index);
        }

        public int GetId()
        {
            return _id;
        }

        public int GetActivationTurn()
        {
            return _activationTurn;
        }

        public LevelData GetLevel()
        {
            return _level;
        }

        public bool IsChallenge()
        {
            return challengeId > 0;
        }

        public void SetTextId(string textId)
        {
            _textId = textId;
        }

        public string GetTextId()
        {
            return _textId;
        }

        public List<QuestCondition> GetConditions()
        {
            return _conditions;
        }

        public List<QuestEffect> GetEffects()
        {
            return _effects;
        }

        /// <summary>
        /// Returns true if any condition reported an update or the event completed. An inactive or
        /// already complete event returns false without looking at the event.
        /// </summary>
        public bool OnGameEvent(GameEvent e)
        {
            if (_isComplete || !isActive)
                return false;

            var updated = false;
            var status = true;
            // Every condition sees the event, because the compound assignments always evaluate
            // their right side. With no conditions, status stays true, so the first event received
            // completes this event.
            foreach (var condition in _conditions)
            {
                updated |= condition.OnGameEvent(e);
                status &= condition.IsComplete();
            }

            _isComplete = status;
            updated |= _isComplete;

            if (_isComplete)
            {
                foreach (var effect in _effects)
                {
                    // Effects run in list order before the quest manager is told that the event
                    // completed.
                    effect.Apply(_level);
                }
                _level.questEventManager.OnEventComplete(this);
            }

            if(_isComplete && this.isInfinite)
            {
                // An infinite event rearms: its conditions reset, the isActive setter runs again
                // to record the new turn and call OnActivate, and completion is cleared. Rearming
                // activation is skipped if the flag was cleared while effects ran.
                foreach(var condition in this._conditions)
                {
                    condition.Reset();
                }

                if(this.isActive)
                {
                    this.isActive = true;
                }
                this._isComplete = false;
            }

            // Completion was cleared above for infinite events, so only non-infinite challenge
            // events send ChallengeComplete.
            if (_isComplete && IsChallenge())
            {
                _level.SendGameEvent(new GameRewardEvent(GameEventType.ChallengeComplete, -1, challengeId));
            }
            return updated;
        }

        public bool IsComplete()
        {
            return _isComplete;
        }

        public bool IsVictoryQuest()
        {
            return _effects.Find(obj => obj.type == QuestEffect.Type.WinMission) != null;
        }

        public bool HasRewardCards()
        {
            bool hasCards = false;

            // The search stops at the first random or specific card found in any reward effect.
            foreach (var effect in this._effects)
            {
                if (!effect.IsReward()) continue;

                var rewards = effect.GetRewards();

                foreach (var reward in rewards)
                {
                    if (reward.type == RewardType.RandomCard || reward.type == RewardType.SpecificCard)
                    {
                        hasCards = true;
                        break;
                    }
                }

                if (hasCards)
                {
                    break;
                }
            }

            return hasCards;
        }

        public int GetRewardCardsNum()
        {
            int cardsNum = 0;

            // Each card-type item in every reward effect is counted. For example, two reward
            // effects holding one random card and one specific card give 2.
            foreach (var effect in this._effects)
            {
                if (!effect.IsReward()) continue;

                var rewards = effect.GetRewards();

                foreach (var reward in rewards)
                {
                    if (reward.type == RewardType.RandomCard || reward.type == RewardType.SpecificCard)
                    {
                        cardsNum++;
                    }
                }
            }

            return cardsNum;
        }

        public RewardItemData[] GetRewards()
        {
            var rewards = new List<RewardItemData>();
            _effects.ForEach(effect =>
			{
                if (effect.IsReward())
                {
                    rewards.AddRange(effect.GetRewards());
                }
			});

            // Returns null, not an empty array, when no reward effect yields items.
            return rewards.Count > 0 ? rewards.ToArray() : null;
        }

        //TEMPLATE
        public QuestEvent TemplateClone()
        {
            // The copy gets id 1 and no level, so assigning isActive stores only the flag and
            // neither records a turn nor calls OnActivate.
            var result = new QuestEvent(name, 1, null);
            result.isActive = isActive;
            result.isShowAsObjective = isShowAsObjective;
            result.isInfinite = this.isInfinite;

            result.SetTextId(_textId);

            foreach (var item in _conditions)
            {
                result.AddCondition(item.TemplateClone());
            }

            foreach (var item in _effects)
            {
                result.AddEffect(item.TemplateClone());
            }

            return result;
        }
    }
}
