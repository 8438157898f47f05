namespace BraroLin.DraleRa.EvtaNix.ViewModel
{
    public class UpdResponse
    {
        /// <summary>
        /// Defaults to null until a caller assigns it, since nothing initializes it.
        /// </summary>
        public string Id { get; set; }



    }
}
