// Stand-in for the Harbor server: see HarborStandIn.cs.
HarborStandIn.Build(args).Run();
