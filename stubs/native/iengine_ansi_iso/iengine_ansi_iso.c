/* Stand-in for iengine_ansi_iso.dll, the fingerprint template engine, with the entry points
   AlriLor.FingerprintManager.Innovatrics calls: init, BMP to raw image, ANSI/ISO template create,
   template size, match score. The engine works only under a licence; none is installed on this
   machine and none can be set here (there is no IEngine_SetLicenseContent, and the code sets
   none), so the engine never starts and every call is refused with IENGINE_E_BADLICENSE, as an
   unlicensed engine refuses them. */

#define IENGINE_E_BADLICENSE 1129

int IEngine_Init(void)
{
    return IENGINE_E_BADLICENSE;
}

int IEngine_ConvertBMP(const unsigned char *bmpImage, int *width, int *height,
                       unsigned char *rawImage, int *length)
{
    return IENGINE_E_BADLICENSE;
}

int ANSI_CreateTemplate(int width, int height, const unsigned char *rawImage,
                        unsigned char *ansiTemplate)
{
    return IENGINE_E_BADLICENSE;
}

int ISO_CreateTemplate(int width, int height, const unsigned char *rawImage,
                       unsigned char *isoTemplate)
{
    return IENGINE_E_BADLICENSE;
}

int ANSI_GetTemplateParameter(const unsigned char *ansiTemplate, unsigned int parameter,
                              unsigned int *value)
{
    return IENGINE_E_BADLICENSE;
}

int ISO_GetTemplateParameter(const unsigned char *isoTemplate, unsigned int parameter,
                             unsigned int *value)
{
    return IENGINE_E_BADLICENSE;
}

int ANSI_VerifyMatch(const unsigned char *probeTemplate, const unsigned char *galleryTemplate,
                     int maxRotation, int *score)
{
    return IENGINE_E_BADLICENSE;
}

int ISO_VerifyMatch(const unsigned char *probeTemplate, const unsigned char *galleryTemplate,
                    int maxRotation, int *score)
{
    return IENGINE_E_BADLICENSE;
}
