namespace taldario.DataStorage.Storage
{
    /// <summary>
    /// Reads a Data object from a place, or writes it there.
    /// </summary>
    public interface IStorage
    {
        void SetData(Data data);
        void ReadData(string path);
        void WriteData(string path);
    }
}
