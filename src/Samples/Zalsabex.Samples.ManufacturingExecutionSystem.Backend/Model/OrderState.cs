namespace Zalsabex.Samples.ManufacturingExecutionSystem.Backend.DomainModel
{
    public enum OrderState
    {
        Initial,
        InProduction,
        Closed,
        Shipped
    }
}
