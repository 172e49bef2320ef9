using System;
using System.Collections;
using IdFenbeza;

// Reads the card on the port named by the first argument, e.g. LPT1, and prints its fields.
try
{
    Hashtable ht;
    Console.WriteLine(new IDInterfaceInvoke().ReadCardId(args[0], out ht));
    Console.WriteLine("Name: " + ht["Name"]);
    Console.WriteLine("Sex: " + ht["Sex"]);
    Console.WriteLine("CertNo: " + ht["CertNo"]);
    Console.WriteLine("Birthday: " + ((DateTime)ht["Birthday"]).ToString("yyyy-MM-dd"));
    Console.WriteLine("Address: " + ht["Address"]);
    return 0;
}
catch (Exception ex)
{
    Console.WriteLine(ex.Message);
    return 1;
}
