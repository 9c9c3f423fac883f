using LitJson;

namespace Dranonor
{
    /// <summary>
    /// Undo record of an object. An object hands one out in CreateMemento and takes it back in
    /// RestoreMemento; commands keep it to rebuild what they destroyed. The record names the object
    /// (id, parent id, type) and can be written to and read back from JSON.
    /// </summary>
    public interface IMemento
    {
        /// <summary>
        /// Id of the object the record was taken from.
        /// </summary>
        string GetID();

        /// <summary>
        /// Id of that object's parent.
        /// </summary>
        string GetParentID();

        /// <summary>
        /// Type name of the record, the key ObjectFactory.CreateMemento makes an empty one from.
        /// </summary>
        string MementoType();

        void SerializeToJson(JsonWriter jsonWriter);

        void DeseriallizeFromJson(JsonData jsonData);
    }
}
