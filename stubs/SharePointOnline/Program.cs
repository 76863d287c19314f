// Starts the SharePoint Online stand-in on the URL in appsettings.json.
SharePointOnline.StandIn.Build(args).Run();
