// Stand-in for the content hub server that the app's "Domain" setting names (the CMS that serves a
// publication's content packets, sign-in, contact and AI search). It listens on 127.0.0.1 with the
// port from the "Port" setting (default 5100; https on "HttpsPort", 5101) and builds every answer from the
// sample publications in its data folder ("DataFolder" setting, default ContentHubData/ beside it).
ContentHub.ContentHubServer.Build(args).Run();
