// Host example: plays Revit's part for the add-in, and no more, through the Revit stand-in.
// It loads the add-in from its manifest, starts it, opens a document, runs each ribbon command as
// Revit would, lets the host idle and shuts the add-in down. The add-in's windows need WPF, so
// this runs on Windows.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

internal static class Program
{
    [STAThread]
    private static void Main()
    {
        var folder = AppDomain.CurrentDomain.BaseDirectory;
        var app = new Application();
        var uiControlledApp = new UIControlledApplication(app);

        // Revit reads the manifest, loads the assembly it names and creates the application class.
        var addIn = XDocument.Load(Path.Combine(folder, "GardaTra2021.RvLiveCoordinates.addin")).Root!.Element("AddIn")!;
        var assembly = Assembly.LoadFrom(Path.Combine(folder, addIn.Element("Assembly")!.Value));
        var external = (IExternalApplication)assembly.CreateInstance(addIn.Element("FullClassName")!.Value)!;
        Console.WriteLine($"OnStartup: {external.OnStartup(uiControlledApp)}");

        // A document with a wall and a generic model that carry X/Y/Z length parameters.
        var doc = new Document(app, "Example", Path.Combine(Path.GetTempPath(), "Example.rvt"));
        doc.SetProjectPosition(1000, 2000, 10, Math.PI / 6);
        var wall = doc.AddElement(BuiltInCategory.OST_Walls, "Wall", new LocationCurve(Line.CreateBound(XYZ.Zero, new XYZ(20, 0, 0))));
        var box = doc.AddElement(BuiltInCategory.OST_GenericModel, "Box", new LocationPoint(new XYZ(5, 5, 0)));
        foreach (var element in new[] { wall, box })
            foreach (var axis in new[] { "X", "Y", "Z" })
                element.AddParameter("Coordinate " + axis, ParameterType.Length);
        app.RaiseDocumentOpened(doc);

        // Each ribbon button runs its command class as Revit does.
        var commandData = new ExternalCommandData(new UIApplication(app));
        foreach (var button in uiControlledApp.GetRibbonPanels().SelectMany(p => p.GetItems()).OfType<PushButton>())
        {
            var command = (IExternalCommand)Assembly.LoadFrom(button.AssemblyName).CreateInstance(button.ClassName)!;
            var message = string.Empty;
            Console.WriteLine($"{button.ClassName}: {command.Execute(commandData, ref message, new ElementSet())}");
        }

        app.RaiseIdling();
        app.RaiseDocumentClosing(doc);
        Console.WriteLine($"OnShutdown: {external.OnShutdown(uiControlledApp)}");
    }
}
