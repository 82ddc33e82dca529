// Stand-in for the product's GUI message library CVGuiMsg (outside code): the types the handlers
// use.
namespace CVGuiMsg
{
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
