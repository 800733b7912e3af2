namespace AlveNix.Cag.Core.Agent
{
    using System.Collections.Generic;

    /// <summary>
    /// The instances an audit gives for one field, each an instance name and its value.
    /// </summary>
    public class AuditValues
    {
        public class Item
        {
            public string InstanceName { get; set; }

            public string Value { get; set; }
        }

        public AuditValues(AuditFieldId fieldId)
        {
            FieldId = fieldId;
        }

        public AuditFieldId FieldId { get; }

        public List<Item> Instances { get; } = new List<Item>();

        public Item Add()
        {
            var item = new Item();
            Instances.Add(item);
            return item;
        }
    }
}
