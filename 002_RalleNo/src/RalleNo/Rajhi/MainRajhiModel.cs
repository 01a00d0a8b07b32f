namespace RalleNo.Rajhi
{
    public class MokafaApi
    {
    }
}
