-- The notice board that winOpreator and Upload read and write, with three sample notices
create table CallBoard (
	id int identity(1,1) not null,
	UploadDate datetime null,
	Caption nvarchar(100) null,
	Uploader nvarchar(50) null,
	Picture nvarchar(255) null,
	FileName nvarchar(50) null,
	FromDate datetime null,
	ToDate datetime null,
	Memo nvarchar(1000) null
);
insert into CallBoard (UploadDate, Caption, Uploader, Picture, FileName, FromDate, ToDate, Memo) values ('2026-12-01', 'Year-end party', 'admin', 'party.jpg', '2026120101.jpg', '2026-12-01', '2026-12-31', 'Friday evening');
insert into CallBoard (UploadDate, Caption, Uploader, Picture, FileName, FromDate, ToDate, Memo) values ('2026-12-02', 'Office closed', 'admin', 'closed.gif', '2026120201.gif', '2026-12-02', '2026-12-09', '');
insert into CallBoard (UploadDate, Caption, Uploader, Picture, FileName, FromDate, ToDate, Memo) values ('2026-12-03', 'Fire drill', 'admin', 'drill.gif', '2026120301.gif', '2026-12-03', '2026-12-10', 'Ten o''clock');
