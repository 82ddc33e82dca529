// Stand-in for the product's message library CVGuiMsg (outside code): the types the handlers use.
namespace CVGuiMsg
{
    public class GenericResp : ProcessingInfoBase
    {
        private int errorCodeValue;
        private string errorMessageValue;
        public int errorCode { get => errorCodeValue; set { errorCodeValue = value; iserrorCodeSet = true; } }
        public string errorMessage { get => errorMessageValue; set { errorMessageValue = value; iserrorMessageSet = true; } }
        public bool iserrorCodeSet { get; private set; }
        public bool iserrorMessageSet { get; private set; }
    }

    /// <summary>SLA figures of an agent: entities that met and missed their SLA.</summary>
    public class SLA_Entity : ProcessingInfoBase
    {
        public int appId { get; set; }
        public int clientId { get; set; }
        public int metSLA { get; set; }
        public int missedSLA { get; set; }
        public double slaPercentage { get; set; }
    }
}
