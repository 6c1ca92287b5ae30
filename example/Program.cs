// Does the host's part: opens the form with the launching page's parameters, prints its data and closes it.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Office.InfoPath;

var inputParameters = new Dictionary<string, string>();
foreach (string pair in args[0].Split('&', StringSplitOptions.RemoveEmptyEntries))
{
    string[] nameAndValue = pair.Split('=', 2);
    inputParameters[nameAndValue[0]] = nameAndValue.Length > 1 ? nameAndValue[1] : string.Empty;
}
var form = new Change_Request.FormCode(new XmlForm(Path.Combine(AppContext.BaseDirectory, "template.xml")));
form.Open(inputParameters);
form.MainDataSource.Save(Console.Out);
Console.WriteLine();
form.Close();
