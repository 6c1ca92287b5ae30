/*
 * Runs the form code the way the host does: each test builds a form on the template, opens it with
 * launch parameters and reads fields back by XPath. The tests cover fields filled from parameters,
 * a new file name on each open that survives a save and reopen, empty input, and when startup and
 * shutdown fire.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Change_Request;
using Microsoft.Office.InfoPath;
using Xunit;

public class FormCodeTests
{
    // Creates the form code on the template as the example does; the caller opens it.
    private static FormCode NewForm()
    {
        return new FormCode(new XmlForm(Path.Combine(AppContext.BaseDirectory, "template.xml")));
    }

    private static string Field(FormCode form, string name)
    {
        // The my prefix resolves only through the template root's xmlns declarations, and a
        // missing field makes SelectSingleNode return null, so InnerText throws.
        return form.MainDataSource.SelectSingleNode("//my:" + name, form.NamespaceManager).InnerText;
    }

    [Fact]
    public void LoadingFillsTheFieldsFromTheLaunchParameters()
    {
        var inputParameters = new Dictionary<string, string> { ["ID"] = "42", ["Owner"] = "Ann Lee", ["PartNo"] = "1234" };
        FormCode form = NewForm();
        form.Open(inputParameters);
        // A second form opened with the same parameters shows that each open makes a different
        // file name.
        FormCode again = NewForm();
        again.Open(inputParameters);

        Assert.Equal("42", Field(form, "PartId"));
        Assert.EndsWith("/Structure%20Browser.aspx?ID=42", Field(form, "PartDetailsUrl"));
        Assert.Equal("Ann Lee", Field(form, "Owner"));
        Assert.Equal("1234", Field(form, "PartNo"));
        Assert.Matches("^CR - 1234 - [0-9a-f-]{36}$", Field(form, "FileName"));
        Assert.NotEqual(Field(form, "FileName"), Field(again, "FileName"));

        // A saved request reopened without launch parameters keeps its file name.
        string saved = Path.GetTempFileName();
        form.MainDataSource.Save(saved);
        // XmlForm loads the whole file in its constructor, so deleting it next doesn't affect the
        // reopened form.
        FormCode reopened = new FormCode(new XmlForm(saved));
        File.Delete(saved);
        reopened.Open(new Dictionary<string, string>());
        Assert.Equal(Field(form, "FileName"), Field(reopened, "FileName"));
    }

    [Fact]
    public void NoIdAndAnEmptyPartNoKeepTheTemplateAndNameAnUnknownPart()
    {
        FormCode form = NewForm();
        form.Open(new Dictionary<string, string> { ["Owner"] = "Bo", ["PartNo"] = "" });

        Assert.Equal("", Field(form, "PartId"));
        Assert.Equal("", Field(form, "PartDetailsUrl"));
        Assert.Matches("^CR - Unknown Part Number - [0-9a-f-]{36}$", Field(form, "FileName"));
    }

    [Fact]
    public void StartupIsRaisedOnOpenAndShutdownBeforeTheHostIsTornDown()
    {
        FormCode form = NewForm();
        bool started = false;
        XmlDocument dataOnShutdown = null;
        form.Startup += (sender, e) => started = true;
        // Captured during Shutdown, the data is still present, while after Close MainDataSource
        // reads null.
        form.Shutdown += (sender, e) => dataOnShutdown = form.MainDataSource;

        form.Open(new Dictionary<string, string>());
        Assert.True(started);
        form.Close();

        Assert.NotNull(dataOnShutdown);
        Assert.Null(form.MainDataSource);
    }
}
