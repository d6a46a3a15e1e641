/*
 * Lists the kinds of data source. The members have no explicit values, so each one's integer is
 * its position counting from zero, and inserting a member shifts every later number.
 */
namespace galreRia.Civil3D.GalreRiaApi.Models
{
    public enum DataSourceType
    {
        Kml,
        ArcGisFeatureService,
        IModel,
        Virginia811,
        Wfs,
        ArcGisSceneService,
        Bim360,
        NativeBim,
        NativeGis,
        Shapefile,
        IModelGis,
        Pix4dCloud,
        RealityCapture,
        LandXml,
        Simple3dModel
    }
}
