// PWEnum is a namespace (some files import it) that most files write as a qualifier, PWEnum.X,
// from namespaces that don't hold it; this alias serves them in every project.
global using PWEnum = Valnelix.Util.PWEnum;
