using CoBrAs.Refactorers;
namespace CoBrAs
{
    class Program
    {
        public static void Main()
        {
            
        }
    }
}
