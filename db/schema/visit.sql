-- Field visits. A visit to a retailer is a tour-plan day line (TourPlanDetail, in
-- tourplan.sql), which keeps the visit's status, times, meeting option and who it met; the RM or
-- ZM who joins the visit is an employee of the line (TourPlanDetailEmployee). The tables here keep
-- what a line has many of, and the day's outing.

-- The day's outing of an employee on a tour plan: how the employee travels.
CREATE TABLE Visit (
    VisitId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    EmployeeId BIGINT NOT NULL,
    TourPlanId BIGINT NOT NULL,
    VisitDate DATE NOT NULL,
    TravelMode VARCHAR(50) NULL,
    VehicleRegistrationNo VARCHAR(50) NULL,
    TravelledWithSenior TINYINT(1) NOT NULL DEFAULT 0,
    Remark VARCHAR(1000) NULL,
    CreatedDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

-- The trail of a visit: the place the app reported at each step of the line (VisitStatus of that
-- step), with the kilometres travelled to it.
CREATE TABLE VisitDetailLatitudeLongitude (
    VisitDetailLatLongId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    TourPlanDetailId BIGINT NOT NULL,
    VisitStatus INT NOT NULL DEFAULT 0,
    Latitude VARCHAR(30) NULL,
    Longitude VARCHAR(30) NULL,
    KMTravelled DECIMAL(18,2) NOT NULL DEFAULT 0,
    FromTime VARCHAR(30) NULL,
    ToTime VARCHAR(30) NULL,
    IsGPSEnable TINYINT(1) NULL,
    IsBatteryStatus VARCHAR(20) NULL,
    TrackMode TINYINT(1) NULL,
    CreatedDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    KEY (TourPlanDetailId)
);

-- The QR codes ("<EmployeeId>-<token>") that an employee shows to be scanned for joint field
-- work; a code is good for one scan.
CREATE TABLE EmployeeQRCode (
    EmployeeQRCodeId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    EmployeeId BIGINT NOT NULL,
    QRCode VARCHAR(100) NOT NULL UNIQUE,
    IsScanned TINYINT(1) NOT NULL DEFAULT 0,
    ScannedDate DATETIME NULL,
    CreatedDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

-- The photos of a visit (POB, shop, ...): the files are under the site's pobPhotos folder.
CREATE TABLE VisitPOBPhoto (
    VisitPOBPhotoId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    TourPlanDetailId BIGINT NOT NULL,
    EmployeeId BIGINT NOT NULL,
    RetailerPhotoName VARCHAR(300) NULL,
    PhotoType VARCHAR(50) NULL,
    CreatedDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

-- The products shown to the retailer on a visit: the COA, the video watched and the image.
CREATE TABLE VisitProductShowcase (
    VisitProductShowcaseId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    TourPlanDetailId BIGINT NOT NULL,
    EmployeeId BIGINT NOT NULL,
    ProductId BIGINT NOT NULL,
    COAName VARCHAR(200) NULL,
    VideoId VARCHAR(100) NULL,
    VideoStartTime VARCHAR(30) NULL,
    VideoEndTime VARCHAR(30) NULL,
    ImageName VARCHAR(200) NULL,
    CreatedDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);
