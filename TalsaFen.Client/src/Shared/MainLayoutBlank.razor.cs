namespace TalsaFen.Client.Shared
{
    public partial class MainLayoutBlank
    {

    }
}
