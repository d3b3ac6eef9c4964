/*
 * Selects tags from one data source with a postfix boolean filter, orders them, and hands them out
 * to a caller in batches. SelectTags runs the filter over the source's tag collection, builds
 * entries holding only dynamic and sort fields, orders them, then keeps a lean snapshot of tag
 * names with their dynamic field values. GetNextRecords walks a cursor through that snapshot,
 * looks each tag up again by name to fill in the other requested fields, and removes the entries
 * it handed out. SelectTags has to run first, since GetNextRecords reads only the snapshot it
 * fills.
 */
using System;
using System.Collections.Generic;
using Torleren.Platform.Transport;
using Torleren.Platform.Logging;
using System.Linq;
using Torleren.Platform.Tasks;

namespace Torleren.Platform.PSI.Server
{
    public class TagBrowseSelector
    {
        /// <summary>
        /// Filter expression in postfix order: operands are tag predicates, operators are NOT, AND
        /// and OR, evaluated per tag by Evaluate.
        /// </summary>
        List<PostfixMember>                                 _filters;
        List<TagBrowseFieldId>                              _fields;
        /// <summary>
        /// Each key is a field to order by; the whole list, bool values included, goes to
        /// TagBrowseHelper.Order, while SortingField looks only at the keys.
        /// </summary>
        List<KeyValuePair<TagBrowseFieldId, bool>>          _sortOrder;
        // next record in snapshot to query
        int                                                 _curIndex;
        DataSource                                          _datasource;
        
        /// <summary>
        /// One entry per selected tag in sorted order, holding the tag name and only its dynamic
        /// field values as captured when SelectTags ran; GetNextRecords removes the entries it
        /// hands out.
        /// </summary>
        public List<KeyValuePair<string, IDictionary<TagBrowseFieldId, IPSIValue>>> Snapshot { get; private set; }

        /// <summary>
        /// Distinct on the fields matters: PickFields and PrepareFullEntry put each field into a
        /// dictionary with Add, which throws on a repeated key.
        /// </summary>
        public TagBrowseSelector(DataSource datasource, List<PostfixMember> filters, List<TagBrowseFieldId> fields,
            List<KeyValuePair<TagBrowseFieldId, bool>> sortOrder)
        {
            // lightweight or heavyweight datasource
            _datasource = datasource; 
            // filters to decide if tag satisfies a condition or not
            _filters = filters;
            // fields to return along with tag name
            _fields = fields.Distinct().ToList();
            // order by field 
            _sortOrder= sortOrder;
            // current point of record returning
            _curIndex = TagBrowseSession.InitIndex;
            // list of tag names and associated dynamic fields
            Snapshot = new List<KeyValuePair<string, IDictionary<TagBrowseFieldId, IPSIValue>>>();
        }

        /// <summary>
        /// Records count in snapshot
        /// </summary>
        public int RecordCount
        {
            // Number of snapshot entries not yet removed by GetNextRecords.
            get { return Snapshot != null ? Snapshot.Count : -1; }
        }

        /// <summary>
        /// Fills the snapshot in one pass and always returns true; each call appends to Snapshot
        /// rather than clearing it.
        /// </summary>
        public bool SelectTags()
        {
            // select tags according to conditions
            var selection = _datasource.TagCollection.Where(tag => Evaluate(tag, _filters));
            // pick wanted fields
            var selectedFields = PickFields(selection);
            // order by ordering tag browse fields
            TagBrowseHelper.Order(ref selectedFields, _sortOrder);

            // Sort-only fields were kept in the entries just so Order could read them;
            // PrepareSnapshot drops them along with every other non-dynamic field.
            PrepareSnapshot(selectedFields); 

            return true;
        }

        /// <summary>
        /// Hands out up to batchSize full records after the cursor and removes each pulled entry
        /// from Snapshot, so the snapshot shrinks as the client reads. Returns ReadPastTheLast
        /// without advancing when the cursor is already at or past the end.
        /// </summary>
        public TagBrowseError GetNextRecords(int batchSize, out List<TagBrowseEntry> tagBrowseEntries)
        {
            TagBrowseError err = TagBrowseError.TBE_SUCCESS;
            tagBrowseEntries = new List<TagBrowseEntry>();

            // The cursor is left where it is, so repeated calls past the end keep returning
            // ReadPastTheLast with an empty list.
            if(_curIndex >= Snapshot.Count)
                return TagBrowseError.ReadPastTheLast;

            // to pull out records we need to remember where we started
            int toClearfrom = _curIndex + 1;
            int pulledCount = 0;

            // A batchSize of zero or less skips the loop and returns TBE_SUCCESS with an empty
            // list. The cursor is pre-incremented, so the first record read is the one after the
            // current cursor.
            for(int i=0; i<batchSize; i++)
            {
                if(++_curIndex < Snapshot.Count)  // return next tag, if one available
                {
                    TagBrowseEntry entry = PrepareFullEntry(Snapshot[_curIndex]);
                    // A null entry means the tag is no longer found by name in the data source; it
                    // is left out of the batch and not counted in pulledCount.
                    if(entry != null)
                    {
                        tagBrowseEntries.Add(entry);
                        pulledCount++;
                    }
                }
                else // no more records, we are already at end record
                {
                    // Reaching the end reports LastBatch even when this call did return records;
                    // the cursor then equals Snapshot.Count until the adjustment below.
                    err = TagBrowseError.LastBatch;
                    break;
                }
            }
            
            if(pulledCount > 0)
            {
                // Example: 10 entries, cursor 2, batchSize 3 reads entries 3, 4 and 5, removes
                // them from index 3 and moves the cursor back to 2, so the entry formerly at 6
                // comes next. With 5 entries, cursor 2 and batchSize 5, entries 3 and 4 are read,
                // LastBatch is set at cursor 5, and after removal 3 entries remain with the cursor
                // at 3, so the next call returns ReadPastTheLast.
                Snapshot.RemoveRange(toClearfrom, pulledCount);
                // quick check
                _curIndex -= pulledCount;
            }

            return err;
        }

        /// <summary>
        /// Evaluates the postfix list for one tag on a stack of booleans: each operand pushes its
        /// predicate's result, NOT replaces the top value, and AND and OR pop the right operand
        /// first, then the left. For [A, B, AND, NOT] the stack goes a, then a b, then
        /// a&amp;&amp;b, then !(a&amp;&amp;b). Every operand predicate is called, whatever the
        /// operators' outcome.
        /// </summary>
        private bool Evaluate(Tag t, List<PostfixMember> l)
        {
            Stack<bool> buff = new Stack<bool>();

            for (int j = 0; j < l.Count; j++)
            {
                PostfixMember m = l[j];

                if(!m.IsOpType)
                {   // we have IPropertyId
                    buff.Push(m.Func(t));
                    continue;
                }

                // so we have an Operator
                switch (m.Op)
                {
                    case Operator.LogicalOp.NOT:
                    {
                        bool noto = buff.Pop();
                        var not = !noto;
                        buff.Push(not);
                        continue;
                    } 
                    case Operator.LogicalOp.AND:
                    {
                        bool operand2 = buff.Pop();
                        bool operand1 = buff.Pop();
                        var and = (operand1 == false) ? false : operand2;
                        buff.Push(and);
                        continue;
                    }
                    case Operator.LogicalOp.OR:
                    {
                        bool operand2 = buff.Pop();
                        bool operand1 = buff.Pop();
                        var or = (operand1 == true) ? true : operand2;
                        buff.Push(or);
                        continue;
                    }
                }
            }

            // An empty filter list leaves the stack empty, so every tag is selected; if several
            // values remain, only the top one counts.
            return (buff.Count > 0) ? buff.Pop() : true;
        }

        /// <summary>
        /// According to fields id defined later, generic tag properties list is converted into tag browse field "container"
        /// </summary>
        /// <param name="tags"> Tag instances with generic properties</param>
        /// <returns></returns>
        private IEnumerable<TagBrowseEntry> PickFields(IEnumerable<Tag> tags)
        {
            // The result is a fully built list, so the filter from SelectTags runs once per tag
            // here, not each time the sequence is enumerated.
            IList<TagBrowseEntry> fieldsList = new List<TagBrowseEntry>();

            foreach(Tag tag in tags)
            {
                Dictionary<TagBrowseFieldId, IPSIValue> dict = new Dictionary<TagBrowseFieldId, IPSIValue>();
                // Only dynamic fields and fields named in the sort order get a value now; the rest
                // are computed per tag by PrepareFullEntry when the record is handed out.
                foreach(var field in _fields)
                {
                    // ignore fields that will not be passed in one batch : quick and dirty 
                    if ( !TagBrowseField.DynamicFieldIds.Contains(field) && !SortingField(field) )
                        continue;

                    dict.Add(field, GetFieldFunc(field)(tag));
                }
                TagBrowseEntry tagBrowseEntry = new TagBrowseEntry(tag.Name, _datasource.Name, _datasource.GetHashCode(), dict);
                fieldsList.Add(tagBrowseEntry);
            }

            return fieldsList;
        }

        /// <summary>
        /// Maps a field id to a function that reads that field from a tag: data-source and tag
        /// facts are wrapped in new values, most configuration fields are read as tag properties,
        /// and value fields pass through the tag's ValueScaler. An id with no case returns null.
        /// </summary>
        private Func<Tag, IPSIValue> GetFieldFunc(TagBrowseFieldId id)
        {
            switch(id)
            {
                case TagBrowseFieldId.TBBF_DATASERVER :
                    return (t => new PSIValue<string>(t.DataSource.Cluster));
                case TagBrowseFieldId.TBBF_COMM :
                    return (t => new PSIValue<string>(t.DataSource.Name));
                case TagBrowseFieldId.TBBF_NAME:
                    return (t => new PSIValue<string>(t.Name));
                case TagBrowseFieldId.TBBF_DESC:
                    return (t => t.GetProperty(PropertyId.TagDescription).Value);
                case TagBrowseFieldId.TBBF_UNIT:
                    return (t => t.GetProperty(PropertyId.TagUnit).Value);
                case TagBrowseFieldId.TBBF_ENG_HIGH:
                    return (t => t.GetProperty(PropertyId.TagEngHigh).Value);
                case TagBrowseFieldId.TBBF_ENG_LOW:
                    return (t => t.GetProperty(PropertyId.TagEngLow).Value);
                case TagBrowseFieldId.TBBF_RAW_HIGH:
                    return (t => t.GetProperty(PropertyId.TagRawHigh).Value);
                case TagBrowseFieldId.TBBF_RAW_LOW:
                    return (t => t.GetProperty(PropertyId.TagRawLow).Value);
                case TagBrowseFieldId.TBBF_IODEVICE:
                    return (t => t.GetProperty(PropertyId.TagIODevice).Value);
                case TagBrowseFieldId.TBBF_MAX:
                    return (t => t.GetProperty(PropertyId.TagMax).Value);
                case TagBrowseFieldId.TBBF_DEADBAND:
                    return (t => t.GetProperty(PropertyId.TagDeadband).Value);
                case TagBrowseFieldId.TBBF_ACCESSNAME:
                    return (t => t.GetProperty(PropertyId.TagAccessName).Value);
                case TagBrowseFieldId.TBBF_SCALING:
                    return (t => t.GetProperty(PropertyId.TagScaling).Value);

                case TagBrowseFieldId.TBBF_EXTENSION:
                    return (t => t.GetProperty(PropertyId.TagExtension).Value);
                case TagBrowseFieldId.TBBF_ADDRESS:
                    return (t => t.GetProperty(PropertyId.TagAddress).Value);

                case TagBrowseFieldId.TBBF_SERVER_1:
                    return (t => t.GetProperty(PropertyId.TagServer1).Value);
                case TagBrowseFieldId.TBBF_SERVER_2:
                    return (t => t.GetProperty(PropertyId.TagServer2).Value);

                // Mode and status fields return the current value of the matching tag element
                // without scaling.
                case TagBrowseFieldId.TBBF_OVERRIDE_MODE:
                    return (t => t.OverrideModeTagElement.Value.Value);
                case TagBrowseFieldId.TBBF_CONTROL_MODE:
                    return (t => t.ControlModeTagElement.Value.Value);
                case TagBrowseFieldId.TBBF_SUBSCRIPTIONS:
                    return (t => new PSIValue<int>(t.NumSubscriptions));
                case TagBrowseFieldId.TBBF_VALUE:
                    return (t => TagBrowseExpressionBuilder.ScaleValue(t.ValueScaler, t.DefaultTagElement.Value.Value));
                case TagBrowseFieldId.TBBF_CALC:
                    return (t => TagBrowseExpressionBuilder.ScaleValue(t.ValueScaler, t.FieldTagElement.Value.Value));
                case TagBrowseFieldId.TBBF_OVERRIDE_VALUE:
                    return (t => TagBrowseExpressionBuilder.ScaleValue(t.ValueScaler, t.OverrideTagElement.Value.Value));
                case TagBrowseFieldId.TBBF_VALID:
                    return (t => TagBrowseExpressionBuilder.ScaleValue(t.ValueScaler, t.ValidTagElement.Value.Value));
                case TagBrowseFieldId.TBBF_ERR_STATE:
                    return (t => t.StatusTagElement.Value.Value);
                
                // These three ids share one value, the cluster, a dot and the tag name, so cluster
                // C1 and tag T give C1.T.
                case TagBrowseFieldId.TBBF_CLUSTER_PATH:
                case TagBrowseFieldId.TBBF_CLUSTER_PATH_UNIQUE:
                case TagBrowseFieldId.DefaultSort:
                    return (t => new PSIValue<string>(t.DataSource.Cluster + "." + t.Name));
                case TagBrowseFieldId.TBBF_ARRAY_SIZE:
                    return (t => new PSIValue<int>(t.DataType.ArraySize));
                case TagBrowseFieldId.TBBF_BIT_WIDTH:
                    return (t => new PSIValue<int>(t.DataType.BitWidth));
                case TagBrowseFieldId.TBBF_DATATYPE:
                    // Reports the tag's type code as an int, except that a tag with a scaler that
                    // is scaled reports TypeCode.Double (14), matching the value fields, which
                    // pass through ScaleValue.
                    return (t => {
                            var typecode = t.DataType.ValueType;
                            if( t.ValueScaler != null && t.ValueScaler.IsScaled() ) 
                                typecode = TypeCode.Double;

                            return new PSIValue<int>(((int)typecode));
                        }
                    );

                case TagBrowseFieldId.TBBF_TRIGGER_RESET_GREATER:
                    return (t => t.GetProperty(PropertyId.TagTrigResetGreater).Value);
                case TagBrowseFieldId.TBBF_TRIGGER_RESET_LESS:
                    return (t => t.GetProperty(PropertyId.TagTrigResetLess).Value);
                case TagBrowseFieldId.TBBF_TRIGGER_SET_GREATER:
                    return (t => t.GetProperty(PropertyId.TagTrigSetGreater).Value);
                case TagBrowseFieldId.TBBF_TRIGGER_SET_LESS:
                    return (t => t.GetProperty(PropertyId.TagTrigSetLess).Value);
                case TagBrowseFieldId.TBBF_TRIGGER_PERIOD:
                    return (t => t.GetProperty(PropertyId.TagTrigPeriod).Value);

                case TagBrowseFieldId.TBBF_TRIGGER_SET_VALUE:
                    return (t => t.GetProperty(PropertyId.TagTrigSetValue).Value);
                case TagBrowseFieldId.TBBF_TRIGGER_RESET_VALUE:
                    return (t => t.GetProperty(PropertyId.TagTrigResetValue).Value);

                case TagBrowseFieldId.TBBF_TRIGGER_COUNT_LIMIT:
                    return (t => t.GetProperty(PropertyId.TagTrigCountLimit).Value);
                default:
                    return null; 
            }
        }

        /// <summary>
        /// Linear scan of the sort keys; the bool paired with each key plays no part here.
        /// </summary>
        private bool SortingField(TagBrowseFieldId field)
        {
            foreach(KeyValuePair<TagBrowseFieldId, bool> entry in _sortOrder)
                if(entry.Key == field)
                    return true;

            return false;
        }

        /// <summary>
        /// Keys each entry by tag name only, so the full record has to be rebuilt later through a
        /// name lookup in the data source.
        /// </summary>
        private void PrepareSnapshot(IEnumerable<TagBrowseEntry> tagBrowseEntries)
        {
            // we strip non-dynamic fields from tag browse fields to minimize the snapshot size 
            foreach (TagBrowseEntry e in tagBrowseEntries)
                Snapshot.Add(new KeyValuePair<string, IDictionary<TagBrowseFieldId, IPSIValue>>(e.TagName, PickDynamicFields(e)));
        }

        private IDictionary<TagBrowseFieldId, IPSIValue> PickDynamicFields(TagBrowseEntry entry)
        {
            IDictionary<TagBrowseFieldId, IPSIValue> dynaFields = new Dictionary<TagBrowseFieldId, IPSIValue>();

            foreach(var pair in entry.TagFields)
            {
                if(TagBrowseField.DynamicFieldIds.Contains(pair.Key))
                    dynaFields.Add(pair.Key, pair.Value);
            }

            return dynaFields;
        }

        private TagBrowseEntry PrepareFullEntry(KeyValuePair<string, IDictionary<TagBrowseFieldId, IPSIValue>> snapshotEntry)
        {
            // The tag is looked up again by name, so a tag gone from the data source since
            // SelectTags yields null.
            Tag pickedTag = _datasource.GetTag(snapshotEntry.Key);
            if ( pickedTag != null )
            {
                ICollection<TagBrowseFieldId> dynaKeys = snapshotEntry.Value.Keys;
                // fields is the snapshot entry's own dictionary, so the other fields are added
                // into it; dynamic values date from SelectTags while these are read now.
                IDictionary<TagBrowseFieldId, IPSIValue> fields = snapshotEntry.Value;
                // pick the remaining tbb fields, according to _fields defined later in query
                foreach(var field in _fields)
                {
                    // A sort field that is requested but not dynamic was dropped from the
                    // snapshot, so it is computed again here.
                    if( dynaKeys.Contains(field) )
                        continue;

                    fields.Add(field, GetFieldFunc(field)(pickedTag));
                }

                TagBrowseEntry newEntry = new TagBrowseEntry(pickedTag.Name, _datasource.Name, _datasource.GetHashCode(), fields);
                return newEntry;
            }
            else
                return null;
        }

        private bool eq(Tag tag)
        {
            return Evaluate(tag, _filters);
        }
    }
}
