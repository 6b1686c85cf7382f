/*
 * Handler signature for image export requests carrying RequestImageExportArgs.
 */
namespace ChartLib.Elements
{
    public delegate void RequestImageExportHandler(object sender, RequestImageExportArgs e);
}
