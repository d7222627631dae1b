/// <summary>
/// Example if and else branches that return a condition's value or print greetings for certain flag
/// combinations.
/// </summary>
class Sample
{
    bool IsAdult(int age)
    {
        if (age >= 18)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    void Greet(bool known, bool formal, string name)
    {
        if (known)
        {
            if (formal || name == null)
            {
                System.Console.WriteLine("Good day");
            }
        }
    }

    void Welcome(bool known, bool formal, string name)
    {
        if (known)
        {
            System.Console.WriteLine("Welcome back");
        }
        else
        {
            // With formal true and name null nothing prints, and any other pair prints Hello.
            if (!(formal && name == null))
            {
                System.Console.WriteLine("Hello");
            }
        }
    }
}
