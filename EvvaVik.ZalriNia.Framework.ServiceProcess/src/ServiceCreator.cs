namespace EvvaVik.ZalriNia.Framework.ServiceProcess
{
    // ServiceCreator
    public delegate IService ServiceCreator(ServiceContext context);
}
