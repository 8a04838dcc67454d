/*
 * Holds one ResultsData per puzzle of a titled set. loadOldData fills every slot through
 * Global.LoadOLD, under names built by Global.createResultsString.
 */
namespace Picbox
{
    public class ResultsDataCollection
    {
        public string title;
        public ResultsData[] results;

        public ResultsDataCollection(string titleIn, int noOfPuzzles)
        {
            title = titleIn;
            results = new ResultsData[noOfPuzzles];
        }

        /// <summary>
        /// This constructor leaves both fields null; XmlSerializer needs it.
        /// </summary>
        public ResultsDataCollection()
        {
        }

        public void loadOldData()
        {
            for (int i = 0; i < results.Length; i++)
                results[i] = (ResultsData)Global.LoadOLD(Global.createResultsString(title, i.ToString()), typeof(ResultsData));
        }
    }
}
